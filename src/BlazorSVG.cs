/*
 * Fetches the resource at Src through the injected HttpClient once the component has first
 * rendered, reads the response as UTF-8 text and renders that text as raw markup inside a div.
 * Until the fetch finishes, the div is empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics
{
    public class BlazorSVG : ComponentBase
    {
        [Inject]
        private HttpClient _httpClient { get; set; }

        [Parameter()]
        public string Src { get; set; }

        private string _svg = "";


        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Only the first render starts the fetch, so a later change to Src does not load new
            // content.
            if (firstRender)
            {
                await InitializeSvg();
            }
        }


        private async Task InitializeSvg()
        {
            _svg = StreamToString( await _httpClient.GetStreamAsync(Src));
            // A re-render has to be requested here because the fetched text arrives after
            // rendering has already happened.
            StateHasChanged();
        }

        public static string StreamToString(Stream stream)
        {
            // Rewinds a stream that can seek; one that cannot is read from where it stands.
            if (stream.CanSeek) stream.Position = 0;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddContent(1, (MarkupString)_svg);
            builder.CloseElement();
        }
    }
}
