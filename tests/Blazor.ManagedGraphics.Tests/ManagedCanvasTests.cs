/*
 * Component tests for ManagedCanvas. Its JS calls (getProperty, createAndLoadImage) get set
 * results through the module interop, and the tests check its markup, its properties, the run
 * batches sent to the 2D context, and which JS references and callbacks it releases. Draw order is
 * read from the order of fill colours in the last batch.
 */
using System.Reflection;
using Blazor.ManagedGraphics.Helpers;
using Blazor.ManagedGraphics.Models.CanvasElements.Polygons;
using Bunit;
using Microsoft.JSInterop;
using Xunit;

namespace Blazor.ManagedGraphics.Tests;

public class ManagedCanvasTests : CanvasTestBase
{
    /// <summary>
    /// Keeps only the fillStyle calls whose colour is among the given ones, in call order, so the
    /// result shows the order in which those elements were drawn.
    /// </summary>
    private List<string> FillStyles(params string[] among) =>
        LastCalls().Where(c => (string)c[0]! == "fillStyle" && among.Contains((string)c[1]!)).Select(c => (string)c[1]!).ToList();

    [Fact]
    public void Rescale_fits_the_internal_size_to_the_container()
    {
        Module.Setup<long>("getProperty", i => (string?)i.Arguments[1] == "offsetWidth").SetResult(800);
        Module.Setup<long>("getProperty", i => (string?)i.Arguments[1] == "offsetHeight").SetResult(600);

        // The container is 800 by 600. 800 / 2000 = 0.4 matches an internal size of 2000 by 2000
        // (the centred rectangle in ElementTests sits on 1000, 1000), and 2000 × 0.4 = 800 then
        // gives the height:800px seen in the markup.
        var canvas = RenderCanvas(p => p.Add(c => c.ScalingMode, ScalingMode.WIDTH));

        Assert.Equal(0.4, canvas.ScaleRatio);
        Assert.Contains("height:800px", Cut.Markup);
        // The third argument of setAttribute is the style value applied to the canvas.
        Assert.Equal("scale:0.4; display:block", Module.Invocations["setAttribute"].Last().Arguments[2]);
    }

    [Fact]
    public async Task Loading_shows_while_forced_and_not_once_the_background_is_built()
    {
        var canvas = RenderCanvas();
        Assert.DoesNotContain("Chargement...", Cut.Markup);

        await Cut.InvokeAsync(() => canvas.ForceLoading(true));
        Assert.Contains("Chargement...", Cut.Markup);

        await Cut.InvokeAsync(() => canvas.ForceLoading(false));
        Assert.DoesNotContain("Chargement...", Cut.Markup);
    }

    [Fact]
    public async Task BackgroundSrc_sets_the_internal_size_and_a_new_one_rebuilds_it()
    {
        // A 400 by 300 background keeps its 4:3 shape at an internal width of 2000, which gives a
        // height of 2000 × 300 / 400 = 1500.
        Module.Setup<double>("getProperty", i => (string?)i.Arguments[1] == "width").SetResult(400);
        Module.Setup<double>("getProperty", i => (string?)i.Arguments[1] == "height").SetResult(300);

        var canvas = RenderCanvas(p => p.Add(c => c.BackgroundSrc, "a.png"));
        Assert.Equal((2000, 1500), (canvas.CurrentInternalWidth, canvas.CurrentInternalHeight));
        Assert.Equal("1500", Cut.Find("canvas").GetAttribute("height"));

        // A new BackgroundSrc loads the new image, and the rebuilt batch begins with the drawImage
        // of the background.
        Cut.Render(p => p.Add(c => c.BackgroundSrc, "b.png"));
        Cut.WaitForAssertion(() => Assert.Contains(Module.Invocations["createAndLoadImage"], i => (string?)i.Arguments[0] == "b.png"));
        Assert.Equal("drawImage", LastCalls()[0][0]);
    }

    /// <summary>
    /// Answers createAndLoadImage for the urls it matches, with a set image or a load failure.
    /// </summary>
    private sealed class ImageLoads : JSRuntimeInvocationHandlerBase<IJSObjectReference>
    {
        /// <summary>
        /// Answers only createAndLoadImage invocations whose url matches the predicate. The false
        /// argument keeps it from being a catch-all handler.
        /// </summary>
        public ImageLoads(Func<string?, bool> url) : base(i => i.Identifier == "createAndLoadImage" && url((string?)i.Arguments[0]), false) { }
        public void Give(IJSObjectReference image) => SetResultBase(image);
        public void Fail() => SetExceptionBase(new JSException("Could not load image"));
    }

    /// <summary>
    /// A JS reference that counts its disposals.
    /// </summary>
    public class DisposalCounter : DispatchProxy
    {
        public int Disposals;

        /// <summary>
        /// Every call through the proxy is counted and answered with a completed ValueTask, which
        /// fits the return type of DisposeAsync.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            Disposals++;
            return ValueTask.CompletedTask;
        }
    }

    [Fact]
    public async Task A_background_that_fails_to_load_leaves_the_initialization_free()
    {
        var missing = new ImageLoads(url => url == "missing.png");
        missing.Fail();
        Module.AddInvocationHandler(missing);
        var canvas = RenderCanvas();

        // bUnit reports the failure from the render, or later if the load fails after it.
        var failure = Record.Exception(() => Cut.Render(p => p.Add(c => c.BackgroundSrc, "missing.png"))) ?? await Renderer.UnhandledException;
        Assert.IsType<JSException>(failure);
        // The wait must end within 5 seconds even though the background failed to load.
        await Cut.InvokeAsync(canvas.WaitUntilBackgroundInitilized).WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task The_images_a_rebuild_replaces_and_the_resize_callback_are_released_at_disposal()
    {
        // Every getProperty returns 1000. a.png loads as first, and any other url loads as later.
        Module.Setup<double>("getProperty", _ => true).SetResult(1000);
        var first = DispatchProxy.Create<IJSObjectReference, DisposalCounter>();
        var later = DispatchProxy.Create<IJSObjectReference, DisposalCounter>();
        var loads = new ImageLoads(url => url == "a.png");
        loads.Give(first);
        Module.AddInvocationHandler(loads);
        loads = new ImageLoads(url => url != "a.png");
        loads.Give(later);
        Module.AddInvocationHandler(loads);
        RenderCanvas(p => p.Add(c => c.BackgroundSrc, "a.png"));

        Cut.Render(p => p.Add(c => c.BackgroundSrc, "b.png"));
        // The first image, and the first snapshot once the new source has rebuilt the background.
        Cut.WaitForAssertion(() => Assert.Equal((1, 1), (((DisposalCounter)(object)first).Disposals, ((DisposalCounter)(object)later).Disposals)));

        // The DotNetObjectReference passed to registerResizeObserver. Once it is disposed, reading
        // its Value throws, and the final assertion relies on that.
        var dotNetRef = (DotNetObjectReference<ManagedCanvas>)Module.Invocations["registerResizeObserver"].Single().Arguments[1]!;
        await DisposeComponentsAsync();
        Assert.Throws<ObjectDisposedException>(() => dotNetRef.Value);
    }

    [Fact]
    public async Task BackgroundRender_runs_on_each_background_rebuild_only()
    {
        var renders = 0;
        // BackgroundRender runs once when the background is first built. A redraw with ForceRedraw
        // does not run it, and Draw(true) rebuilds the background and does.
        var canvas = RenderCanvas(p => p.Add(c => c.BackgroundRender, _ => { renders++; return Task.CompletedTask; }));
        Assert.Equal(1, renders);

        canvas.ForceRedraw = true;
        await Cut.InvokeAsync(() => canvas.Draw());
        Assert.Equal(1, renders);

        await Cut.InvokeAsync(() => canvas.Draw(true));
        Assert.Equal(2, renders);
    }

    [Fact]
    public async Task Background_elements_go_into_the_snapshot_and_others_draw_on_top_in_list_order()
    {
        var canvas = RenderCanvas();
        var background = new BackgroundPolygon { Color = "#111111", Vertices = Square(0, 0, 100) };
        var first = new Polygon { Color = "#222222", Vertices = Square(200, 0, 100) };
        var second = new Polygon { Color = "#333333", Vertices = Square(400, 0, 100) };
        var colours = new[] { "#111111", "#222222", "#333333" };
        await Add(first);
        // Adding a background element rebuilds the background. Its colour shows in the batch
        // before last, and the last batch then fills only the foreground polygon on top.
        await Add(background);
        var runs = JSInterop.Invocations["run"];
        Assert.Contains("#111111", ((IEnumerable<object?[]>)runs[runs.Count - 2].Arguments[1]!).Select(c => c[1]));
        Assert.Equal(new[] { "#222222" }, FillStyles(colours));

        await Add(second);
        Assert.Equal(new[] { "#222222", "#333333" }, FillStyles(colours));

        // With keepPosition false, re-adding first moves it to the end of the list, so it now
        // draws after second.
        await Add(first, keepPosition: false);
        Assert.Equal(new[] { "#333333", "#222222" }, FillStyles(colours));

        // Removing an element returns true once, and false when it is no longer on the canvas.
        Assert.True(await Cut.InvokeAsync(() => canvas.RemoveCanvasElement(second)));
        Assert.False(await Cut.InvokeAsync(() => canvas.RemoveCanvasElement(second)));
        Assert.Equal(new[] { "#222222" }, FillStyles(colours));

        // Leaving the background elements in place still clears every foreground fill. The next
        // call removes the background element and returns true, and a call on an empty canvas
        // returns false.
        Assert.True(await Cut.InvokeAsync(() => canvas.RemoveAllCanvasElements(removeBackgroundElements: false)));
        Assert.Empty(FillStyles(colours));
        Assert.True(await Cut.InvokeAsync(() => canvas.RemoveAllCanvasElements()));
        Assert.False(await Cut.InvokeAsync(() => canvas.RemoveAllCanvasElements()));
    }

    [Fact]
    public async Task Every_element_hears_a_move_and_is_told_when_an_earlier_one_took_it()
    {
        RenderCanvas();
        var lower = new ClickablePolygon { Color = "#0000FF", FocusedColor = "#00FFFF", Vertices = Square(0, 0, 100) };
        var upper = new ClickablePolygon { Color = "#0000FF", FocusedColor = "#00FFFF", Vertices = Square(100, 0, 100) };
        await Add(lower);
        await Add(upper);

        // (50, 50) is over the lower polygon only, so it alone takes the focused colour. Moving to
        // (150, 50) focuses the upper one and returns the lower one to its colour, because every
        // element hears each move.
        Move(50, 50);
        Assert.Equal(("#00FFFF", "#0000FF"), (lower.Color, upper.Color));

        Move(150, 50);
        Assert.Equal(("#0000FF", "#00FFFF"), (lower.Color, upper.Color));
    }
}
