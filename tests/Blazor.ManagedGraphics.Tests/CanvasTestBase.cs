/*
 * Base for the bUnit tests: it renders ManagedCanvas with JS interop that answers unplanned calls,
 * fires mouse events on the rendered canvas element, and reads back the 2D context calls that were
 * sent. RenderCanvas must run first, because Cut stays null until then and Add and the mouse
 * helpers all use it.
 */
using Blazor.ManagedGraphics.Models.CanvasElements;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Blazor.ManagedGraphics.Tests;

/// <summary>
/// Renders ManagedCanvas with bUnit's JS interop (calls answered with defaults unless set up) and
/// fires the canvas's own browser events.
/// </summary>
public abstract class CanvasTestBase : BunitContext
{
    protected readonly BunitJSModuleInterop Module;
    protected IRenderedComponent<ManagedCanvas> Cut = null!;

    protected CanvasTestBase()
    {
        // Loose mode answers any call without a set result with a default value instead of failing
        // the test, so only the calls a test cares about need a Setup.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Module = JSInterop.SetupModule();
        Module.SetupModule(_ => true, isCatchAllHandler: true);
    }

    protected ManagedCanvas RenderCanvas(Action<ComponentParameterCollectionBuilder<ManagedCanvas>>? parameters = null)
    {
        Cut = Render(parameters);
        return Cut.Instance;
    }

    /// <summary>
    /// Corners go clockwise on screen, starting at the top-left: Square(100, 100, 200) gives
    /// (100,100), (300,100), (300,300), (100,300).
    /// </summary>
    protected static List<Point> Square(double left, double top, double size) => new()
    {
        new Point(left, top), new Point(left + size, top), new Point(left + size, top + size), new Point(left, top + size),
    };

    /// <summary>
    /// The call runs through the renderer's dispatcher because it changes component state;
    /// keepPosition is true unless a test passes false.
    /// </summary>
    protected Task Add(ICanvasElement element, bool keepPosition = true) =>
        Cut.InvokeAsync(() => Cut.Instance.AddOrUpdateCanvasElement(element, keepPosition));

    /// <summary>
    /// Each event goes to the canvas element itself, carrying only the offset coordinates that At
    /// sets.
    /// </summary>
    protected void Move(double x, double y) => Cut.Find("canvas").MouseMove(At(x, y));
    protected void Down(double x, double y) => Cut.Find("canvas").MouseDown(At(x, y));
    protected void Up(double x, double y) => Cut.Find("canvas").MouseUp(At(x, y));
    protected void Click(double x, double y) => Cut.Find("canvas").Click(At(x, y));
    protected void DblClick(double x, double y) => Cut.Find("canvas").DoubleClick(At(x, y));

    /// <summary>
    /// A press, one move straight to the target and a release, so an element sees a whole drag with
    /// a single step in the middle.
    /// </summary>
    protected void Drag(double fromX, double fromY, double toX, double toY)
    {
        Down(fromX, fromY);
        Move(toX, toY);
        Up(toX, toY);
    }

    /// <summary>
    /// The 2D context calls that the last batch (or single call) sent to the browser.
    /// </summary>
    protected List<object?[]> LastCalls() => ((IEnumerable<object?[]>)JSInterop.Invocations["run"].Last().Arguments[1]!).ToList();

    /// <summary>
    /// Only OffsetX and OffsetY are set, and every other coordinate stays zero, so the canvas
    /// handlers are expected to read the offsets.
    /// </summary>
    private static MouseEventArgs At(double x, double y) => new() { OffsetX = x, OffsetY = y };
}
