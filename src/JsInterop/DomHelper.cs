/*
 * Wraps a JavaScript isolation module behind async methods. Each method awaits the same lazily
 * imported module and forwards its arguments to the module function of matching name. The first
 * call of any method triggers the import, and later calls reuse it. Element handles come back as
 * IJSObjectReference and are passed back into the property, attribute, observer and bitmap calls.
 * DisposeAsync releases the module.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Blazor.ManagedGraphics.JsInterop
{
    /// <summary>
    /// https://learn.microsoft.com/en-us/aspnet/core/client-side/javascript-interop/?view=aspnetcore-7.0#organize-js-code-in-javascript-isolation-modules
    /// </summary>
    public class DomHelper : IAsyncDisposable
    {
        /// <summary>
        /// Lazy caches the import task, so the module is imported once even when first calls
        /// overlap; if the import faults, that faulted task stays cached and every later call
        /// rethrows.
        /// </summary>
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;

        public DomHelper(IJSRuntime jsRuntime)
        {
            moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
               "import", "./_content/Blazor.ManagedGraphics/js/domHelper.js").AsTask());
        }

        public async ValueTask<IJSObjectReference> GetIJSObjectReference(ElementReference target)
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<IJSObjectReference>("getIJSObjectReference", target);
        }

        public async ValueTask<T> GetProperty<T>(IJSObjectReference target, string property)
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<T>("getProperty", target, property);
        }

        public async Task SetProperty<T>(IJSObjectReference target, string property, T value)
        {
            var module = await moduleTask.Value;
            // The JS return value is deserialized as T and then discarded.
            await module.InvokeAsync<T>("setProperty", target, property, value);
        }

        public async ValueTask<T> GetAttribute<T>(IJSObjectReference target, string property)
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<T>("getAttribute", target, property);
        }

        public async Task SetAttribute<T>(IJSObjectReference target, string property, T value)
        {
            var module = await moduleTask.Value;
            await module.InvokeAsync<T>("setAttribute", target, property, value);
        }

        public async ValueTask<IJSObjectReference> CreateElement(string type)
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<IJSObjectReference>("createElement", type);
        }

        public async ValueTask<IJSObjectReference> CreateAndLoadImage(string url)
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<IJSObjectReference>("createAndLoadImage", url);
        }

        /// <summary>
        /// The caller keeps ownership of csObj; disposing it stops further JS callbacks into that
        /// object.
        /// </summary>
        public async Task RegisterResizeObserver<T>(IJSObjectReference target, DotNetObjectReference<T> csObj) where T : class
        {
            var module = await moduleTask.Value;
            await module.InvokeVoidAsync("registerResizeObserver", target, csObj);
        }

        /// <summary>
        /// Width and height are passed as strings and default to "100".
        /// </summary>
        public async Task<string> AddDimensionsToSVG(string svg, string width = "100", string height = "100")
        {
            var module = await moduleTask.Value;
            return await module.InvokeAsync<string>("addDimensionsToSVG", svg, width, height);
        }

        ///https://stackoverflow.com/questions/1629817/is-there-a-way-to-take-a-screenshot-of-a-div/39036716#39036716
        public async Task<string> ExtractBitmap(IJSObjectReference target, double top, double left, double width, double height, double? renderWidth, double? renderHeight)
        {
            var module = await moduleTask.Value;
            // A null render size falls back to the extracted width or height, so the bitmap is
            // produced at its source size.
            return await module.InvokeAsync<string>("extractBitmap", target, top, left, width, height, renderWidth ?? width, renderHeight ?? height);
        }

        public async ValueTask DisposeAsync()
        {
            // Disposes only when the module was actually requested, so disposing an unused helper
            // starts no import.
            if (moduleTask.IsValueCreated)
            {
                var module = await moduleTask.Value;
                await module.DisposeAsync();
            }
        }
    }
}
