/*
 * Drives each element type through the canvas's own mouse events on a freshly rendered canvas.
 * Each test then checks the element's properties, its callbacks, or the context calls in the last
 * batch sent. Positions are offset coordinates on the canvas.
 */
using Blazor.ManagedGraphics.Models.CanvasElements.Images;
using Blazor.ManagedGraphics.Models.CanvasElements.Polygons;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using Bunit;
using Xunit;

namespace Blazor.ManagedGraphics.Tests;

/// <summary>
/// Each element driven through the canvas's own mouse events.
/// </summary>
public class ElementTests : CanvasTestBase
{
    /// <summary>
    /// Turns a Point into a tuple so that assertions can compare against tuple literals.
    /// </summary>
    private static (double, double) At(Point point) => (point.X, point.Y);

    [Fact]
    public async Task ClickablePolygon_runs_its_callbacks_inside_and_shows_its_focused_colour_while_hovered()
    {
        RenderCanvas();
        var log = new List<string>();
        var polygon = new ClickablePolygon
        {
            Color = "#0000FF", FocusedColor = "#00FFFF", Vertices = Square(100, 100, 200),
            OnClickCallback = p => { log.Add("click"); return Task.CompletedTask; },
            OnDblClickCallback = p => { log.Add("dblclick"); return Task.CompletedTask; },
        };
        await Add(polygon);

        // (50, 50) lies outside the square from 100 to 300, so only the click and double-click at
        // (200, 200) are logged, in that order.
        Click(50, 50);
        Click(200, 200);
        DblClick(200, 200);
        Assert.Equal(new[] { "click", "dblclick" }, log);

        // Hovering swaps Color for FocusedColor, and a mouseout with no coordinates restores the
        // original colour.
        Move(200, 200);
        Assert.Equal("#00FFFF", polygon.Color);
        Cut.Find("canvas").MouseOut();
        Assert.Equal("#0000FF", polygon.Color);
    }

    [Fact]
    public async Task EditablePolygon_corner_drags_and_OnUpdate()
    {
        RenderCanvas();
        var updates = 0;
        var polygon = new EditablePolygon { Vertices = Square(100, 100, 400), OnUpdate = _ => { updates++; return Task.CompletedTask; } };
        await Add(polygon);

        // Corner (100, 100) is dragged to (50, 60). The move to (0, 0) after the release must not
        // drag it further, and the whole drag yields exactly one OnUpdate.
        Drag(100, 100, 50, 60);
        Move(0, 0);

        Assert.Equal((50, 60), At(polygon.Vertices[0]));
        Assert.Equal(1, updates);
    }

    [Fact]
    public async Task EditablePolygon_adds_a_corner_at_the_plus_of_a_hovered_edge_and_removes_corners_down_to_three()
    {
        RenderCanvas();
        var polygon = new EditablePolygon { Vertices = Square(100, 100, 400) };
        await Add(polygon);

        // A hover 5 pixels below the top edge (100,100)-(500,100) draws a "+" at that edge's
        // midpoint, (300, 100). Clicking that point inserts a corner there between the first and
        // second vertices.
        Move(300, 105);
        Assert.Contains(LastCalls(), c => c[0] as string == "fillText" && c[1] as string == "+" && (double)c[2]! == 300 && (double)c[3]! == 100);
        Click(300, 100);
        Assert.Equal(new[] { (100.0, 100.0), (300, 100), (500, 100), (500, 500), (100, 500) }, polygon.Vertices.Select(At));

        // A double-click on a corner removes it. After (300, 100) and (100, 100) are gone, three
        // corners remain, and one more double-click leaves the count at three.
        DblClick(300, 100);
        DblClick(100, 100);
        Assert.Equal(new[] { (500.0, 100.0), (500, 500), (100, 500) }, polygon.Vertices.Select(At));
        DblClick(500, 100);
        Assert.Equal(3, polygon.Vertices.Count);
    }

    [Fact]
    public async Task ResizableRectangle_takes_its_sides_in_order_and_moves_by_its_inside_and_resizes_by_a_corner()
    {
        var canvas = RenderCanvas();
        var centred = new ResizableRectangle(canvas);
        // On this canvas the rectangle built from it is a 500-wide square centred on (1000, 1000).
        Assert.Equal((750, 750, 1250, 1250), (centred.Left, centred.Top, centred.Right, centred.Bottom));

        var updates = 0;
        var rectangle = new ResizableRectangle(100, 300, 200, 600) { OnUpdate = _ => { updates++; return Task.CompletedTask; } };
        // The arguments (100, 300, 200, 600) come out as Top 100, Bottom 300, Left 200 and Right
        // 600.
        Assert.Equal((200, 100, 600, 300), (rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom));
        await Add(rectangle);

        // A press inside the rectangle, at (400, 200), followed by a move of (+50, +50) shifts all
        // four sides by 50.
        Drag(400, 200, 450, 250);
        Assert.Equal((250, 150, 650, 350), (rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom));

        // A press on the top-right corner (650, 150) moved to (700, 50) changes only Right and
        // Top. That gives a width of 700 - 250 = 450 and a height of 350 - 50 = 300. Only one
        // OnUpdate is expected across both drags.
        Drag(650, 150, 700, 50);
        Assert.Equal((250, 50, 700, 350), (rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom));
        Assert.Equal((450, 300), (rectangle.Width, rectangle.Height));
        Assert.Equal(1, updates);
    }

    [Fact]
    public async Task ImageElement_fits_the_image_into_its_Width_square_with_the_label_lines_under_it()
    {
        // The image reports as 600 by 300. Fitted into a 150 square centred on (500, 500), it
        // draws at 150 by 75, from x 500 - 75 = 425 and y 500 - 37.5 = 462.5.
        Module.Setup<double>("getProperty", i => (string?)i.Arguments[1] == "width").SetResult(600);
        Module.Setup<double>("getProperty", i => (string?)i.Arguments[1] == "height").SetResult(300);
        RenderCanvas();
        var image = new ImageElement { Src = "a.png", Center = new Point(500, 500), Label = "one\ntwo" };
        await Add(image);

        var calls = LastCalls();
        // Skip(2) drops the call name and the image reference, leaving the position and size.
        Assert.Contains(calls, c => c[0] as string == "drawImage" && c.Skip(2).SequenceEqual(new object[] { 425.0, 462.5, 150.0, 75.0 }));
        Assert.Equal(new object[] { "one", 500.0, 567.5, "two", 500.0, 612.5 }, calls.Where(c => c[0] as string == "fillText").SelectMany(c => c.Skip(1)));
        // (425, 575) is the bottom-left corner of the 150 square spanning 425 to 575, so the edge
        // counts as inside. (424, 500) lies one pixel to the left of it.
        Assert.True(image.IsInside(425, 575, Cut.Instance));
        Assert.False(image.IsInside(424, 500, Cut.Instance));
    }

    [Fact]
    public async Task DragableImageElement_moves_while_dragged_and_goes_on_a_double_click()
    {
        var canvas = RenderCanvas();
        var events = new List<string>();
        var image = new DragableImageElement
        {
            Src = "a.png", Center = new Point(500, 500),
            OnUpdate = _ => { events.Add("update"); return Task.CompletedTask; },
            OnRemove = _ => { events.Add("remove"); return Task.CompletedTask; },
        };
        await Add(image);

        // The drag moves the centre by (+20, -20). The later move to (600, 600) comes after the
        // release and must leave the centre where it is.
        Drag(500, 500, 520, 480);
        Move(600, 600);
        Assert.Equal((520, 480), At(image.Center!));

        // The drag produced one update, and the double-click then removes the element, so
        // RemoveCanvasElement afterwards finds nothing and returns false.
        DblClick(520, 480);
        Assert.Equal(new[] { "update", "remove" }, events);
        Assert.False(await Cut.InvokeAsync(() => canvas.RemoveCanvasElement(image)));
    }

    [Fact]
    public async Task DragableImageElement_comes_on_top_when_pressed()
    {
        RenderCanvas();
        var below = new DragableImageElement { Src = "a.png", Center = new Point(500, 500) };
        var above = new DragableImageElement { Src = "a.png", Center = new Point(600, 500) };
        await Add(below);
        await Add(above);

        // Pressing and releasing on the lower element brings it to the top. The next press at
        // (550, 500), where both overlap, then takes the lower element, and the 10-pixel move
        // shifts it to (510, 500).
        Down(450, 500);
        Up(450, 500);
        Down(550, 500);
        Move(560, 500);

        Assert.Equal((510, 500), At(below.Center!));
        Assert.Equal((600, 500), At(above.Center!));
    }
}
