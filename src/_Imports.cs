global using Microsoft.AspNetCore.Components.Web;
global using System.Net.Http.Json;
global using System.Threading.Tasks;
