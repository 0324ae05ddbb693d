// Stand-in for the Blazor.Extensions.Canvas package (not served here), written from its callers in
// src/: the BECanvas component, one <canvas> whose browser events call the given actions.
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Blazor.Extensions
{
    public class BECanvas : ComponentBase
    {
        [Parameter] public long Width { get; set; }
        [Parameter] public long Height { get; set; }
        [Parameter] public Action<MouseEventArgs>? OnMouseMove { get; set; }
        [Parameter] public Action<MouseEventArgs>? OnMouseDown { get; set; }
        [Parameter] public Action<MouseEventArgs>? OnMouseUp { get; set; }
        [Parameter] public Action<MouseEventArgs>? OnClick { get; set; }
        [Parameter] public Action<MouseEventArgs>? OnDblClick { get; set; }
        [Parameter] public Action<MouseEventArgs>? OnMouseOut { get; set; }
        [Parameter] public Action<DragEventArgs>? OnDrop { get; set; }
        [Parameter] public Action<DragEventArgs>? OnDragOver { get; set; }
        [Parameter] public Action<DragEventArgs>? OnDragEnd { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = default!;

        public ElementReference CanvasReference { get; private set; }

        public async Task<Canvas2DContext> CreateCanvas2DAsync()
        {
            var module = await JS.InvokeAsync<IJSObjectReference>("import", "./_content/Blazor.Extensions.Canvas/canvas.js");
            var context = await module.InvokeAsync<IJSObjectReference>("getContext", CanvasReference);
            return new Canvas2DContext(module, context);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "canvas");
            builder.AddAttribute(1, "width", Width);
            builder.AddAttribute(2, "height", Height);
            builder.AddAttribute(3, "onmousemove", OnMouseMove);
            builder.AddAttribute(4, "onmousedown", OnMouseDown);
            builder.AddAttribute(5, "onmouseup", OnMouseUp);
            builder.AddAttribute(6, "onclick", OnClick);
            builder.AddAttribute(7, "ondblclick", OnDblClick);
            builder.AddAttribute(8, "onmouseout", OnMouseOut);
            builder.AddAttribute(9, "ondrop", OnDrop);
            builder.AddAttribute(10, "ondragover", OnDragOver);
            builder.AddAttribute(11, "ondragend", OnDragEnd);
            builder.AddElementReferenceCapture(12, reference => CanvasReference = reference);
            builder.CloseElement();
        }
    }
}
