// Stand-in for the Blazor.Extensions.Canvas package (not served here), written from its callers in
// src/: the 2D context calls they make, run by wwwroot/canvas.js on the page's canvas.
using Microsoft.JSInterop;

namespace Blazor.Extensions.Canvas.Canvas2D
{
    public enum TextBaseline { Alphabetic, Bottom, Middle }

    public enum TextAlign { Center }

    public class Canvas2DContext
    {
        private readonly IJSObjectReference _module;
        private readonly IJSObjectReference _context;

        /// <summary>
        /// Calls made between BeginBatchAsync and EndBatchAsync, sent in one go; null outside a batch.
        /// </summary>
        private List<object?[]>? _batch;

        internal Canvas2DContext(IJSObjectReference module, IJSObjectReference context)
        {
            _module = module;
            _context = context;
        }

        public Task ClearRectAsync(double x, double y, double width, double height) => CallAsync("clearRect", x, y, width, height);
        public Task FillRectAsync(double x, double y, double width, double height) => CallAsync("fillRect", x, y, width, height);
        public Task DrawImageAsync(object image, double x, double y, double width, double height) => CallAsync("drawImage", image, x, y, width, height);
        public Task SetFontAsync(string value) => CallAsync("font", value);
        public Task SetFillStyleAsync(string value) => CallAsync("fillStyle", value);
        public Task SetTextBaselineAsync(TextBaseline value) => CallAsync("textBaseline", value.ToString().ToLowerInvariant());
        public Task SetTextAlignAsync(TextAlign value) => CallAsync("textAlign", value.ToString().ToLowerInvariant());
        public Task FillTextAsync(string text, double x, double y) => CallAsync("fillText", text, x, y);
        public Task FillAsync(Path2D path) => CallAsync("fill", path.Reference);

        public Task BeginBatchAsync()
        {
            _batch ??= new List<object?[]>();
            return Task.CompletedTask;
        }

        public async Task EndBatchAsync()
        {
            var calls = _batch;
            _batch = null;
            if (calls?.Count > 0)
            {
                await _module.InvokeVoidAsync("run", _context, calls);
            }
        }

        private async Task CallAsync(string name, params object?[] args)
        {
            var call = args.Prepend(name).ToArray();
            if (_batch != null)
            {
                _batch.Add(call);
            }
            else
            {
                await _module.InvokeVoidAsync("run", _context, new[] { call });
            }
        }
    }
}
