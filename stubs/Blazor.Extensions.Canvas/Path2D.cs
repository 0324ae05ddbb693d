// Stand-in for the Blazor.Extensions.Canvas package (not served here), written from its callers in
// src/: a browser Path2D built from SVG path text.
using Microsoft.JSInterop;

namespace Blazor.Extensions.Canvas.Canvas2D
{
    public class Path2D : IAsyncDisposable
    {
        private readonly IJSRuntime _js;

        internal IJSObjectReference? Reference { get; private set; }

        public Path2D(IJSRuntime js)
        {
            _js = js;
        }

        public async Task Initialize(string? svgPath)
        {
            Reference = await _js.InvokeConstructorAsync("Path2D", svgPath ?? "");
        }

        public async ValueTask DisposeAsync()
        {
            if (Reference != null)
            {
                await Reference.DisposeAsync();
            }
        }
    }
}
