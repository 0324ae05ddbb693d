/*
 * End-to-end test of the example app in a real browser. InitializeAsync picks a free port, starts
 * the built example as a separate dotnet process, polls until it answers, then launches Chromium
 * through Playwright with a fixed viewport. The test reads canvas pixels straight from the page's
 * 2D context and maps its mouse positions from internal pixels to page coordinates through the
 * canvas bounding box, which must be stored in _box before At or Drag is used. DisposeAsync closes
 * the browser and kills the app's process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Playwright;
using Xunit;

namespace Blazor.ManagedGraphics.Tests;

/// <summary>
/// Starts the example app on a free loopback port and uses its page in headless Debian Chromium.
/// Positions are in the canvas's internal pixels: the background image makes it 2000 by 1500.
/// </summary>
public class ExampleBrowserTests : IAsyncLifetime
{
    private Process _app = null!;
    private string _url = null!;
    private IPlaywright _playwright = null!;
    private IBrowser _browser = null!;
    private IPage _page = null!;
    private LocatorBoundingBoxResult _box = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port. The listener is stopped again at once so the app
        // can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        // The example project folder serves as the working directory, so the app's content root
        // and static web assets resolve.
        var exampleDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../examples/Blazor.ManagedGraphics.Example"));
        // The example's build output is found by swapping the test project's folder for the
        // example's in the same output path. This expects the example to be built with the same
        // configuration and framework.
        var dll = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Blazor.ManagedGraphics.Tests"), Path.Combine("examples", "Blazor.ManagedGraphics.Example"));
        _app = Process.Start(new ProcessStartInfo("dotnet", $"{Path.Combine(dll, "Blazor.ManagedGraphics.Example.dll")} --urls {_url}")
        {
            WorkingDirectory = exampleDir,
            RedirectStandardOutput = true,
        })!;
        // Standard output is drained asynchronously so the app never blocks on a full pipe.
        _app.BeginOutputReadLine();
        using var http = new HttpClient();
        // Polls every 500 ms. Once tries reaches 120 the exception filter no longer matches and
        // the HttpRequestException ends the test setup, which gives about a minute in all.
        for (var tries = 0; ; tries++)
        {
            try { await http.GetStringAsync(_url); break; }
            catch (HttpRequestException) when (tries < 120) { await Task.Delay(500); }
        }

        _playwright = await Playwright.CreateAsync();
        _browser = await _playwright.Chromium.LaunchAsync(new()
        {
            ExecutablePath = "/usr/bin/chromium",
            Args = new[] { "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--disable-sync", "--no-first-run" },
        });
        // At the 0.4 scale the test expects, the 2000 by 1500 canvas shows as 800 by 600, which
        // fits inside this 1200 by 700 viewport.
        _page = await _browser.NewPageAsync(new() { ViewportSize = new() { Width = 1200, Height = 700 } });
    }

    public async Task DisposeAsync()
    {
        await _browser.DisposeAsync();
        _playwright.Dispose();
        _app.Kill(true);
        _app.Dispose();
    }

    /// <summary>
    /// Scales an internal pixel by the box size and adds the box origin. With an 800-wide box,
    /// internal x 1000 becomes _box.X + 400.
    /// </summary>
    private (float, float) At(double x, double y) => (_box.X + (float)(x * _box.Width / 2000), _box.Y + (float)(y * _box.Height / 1500));

    /// <summary>
    /// getImageData reads internal pixels, so no mapping is needed. Drawing arrives asynchronously
    /// from the server, so the check polls for up to 5 seconds and turns a timeout into a readable
    /// assertion failure.
    /// </summary>
    private async Task ExpectPixel(double x, double y, string rgb)
    {
        try
        {
            await _page.WaitForFunctionAsync(@"([x, y, rgb]) => Array.from(document.querySelector('canvas')
                .getContext('2d').getImageData(x, y, 1, 1).data.slice(0, 3)).join() === rgb", new object[] { x, y, rgb }, new() { Timeout = 5000 });
        }
        catch (TimeoutException)
        {
            Assert.Fail($"canvas pixel ({x}, {y}) is not {rgb}");
        }
    }

    private async Task Drag(double fromX, double fromY, double toX, double toY)
    {
        var (x, y) = At(fromX, fromY);
        await _page.Mouse.MoveAsync(x, y);
        await _page.Mouse.DownAsync();
        (x, y) = At(toX, toY);
        // The five intermediate steps make the canvas receive mousemove events during the drag,
        // not just at its end.
        await _page.Mouse.MoveAsync(x, y, new() { Steps = 5 });
        await _page.Mouse.UpAsync();
    }

    [Fact]
    public async Task Example_page_draws_every_element_and_answers_the_user()
    {
        await _page.GotoAsync(_url);
        // The test waits for the canvas whose style includes display:block, the style the
        // component sets once it has rescaled.
        var canvas = _page.Locator("canvas[style*='display:block']");
        await canvas.WaitForAsync();
        Assert.Contains("scale:0.4", await canvas.GetAttributeAsync("style"));
        _box = (await canvas.BoundingBoxAsync())!;

        // (1800, 1400) is expected to show only the background colour, the same colour that the
        // element spots show after remove-all. Each later point checks one drawn element's colour.
        await ExpectPixel(1800, 1400, "208,228,240");
        await ExpectPixel(300, 300, "153,153,153");
        await ExpectPixel(1000, 200, "0,0,255");
        await ExpectPixel(350, 900, "0,170,0");
        await ExpectPixel(1000, 900, "170,0,170");
        await ExpectPixel(1500, 300, "255,136,0");
        await ExpectPixel(1500, 900, "255,136,0");

        var (x, y) = At(1000, 200);
        await _page.Mouse.ClickAsync(x, y);
        // Clicking the element at (1000, 200) changes its colour and writes to the page's log.
        await ExpectPixel(1000, 200, "0,255,255");
        await Assertions.Expect(_page.Locator("#log")).ToHaveTextAsync("Clickable clicked");

        // (650, 1150) shows the background until the element grabbed at (600, 1100) is dragged by
        // (+100, +200) over it.
        await ExpectPixel(650, 1150, "208,228,240");
        await Drag(600, 1100, 700, 1300);
        await ExpectPixel(650, 1150, "0,170,0");

        // TargetPosition is relative to the canvas box, in page pixels, so internal (1800, 200) is
        // scaled by the box size without adding the box origin.
        await _page.DragAndDropAsync("#drag-source", "canvas", new() { TargetPosition = new() { X = 1800 * _box.Width / 2000, Y = 200 * _box.Height / 1500 } });
        await ExpectPixel(1800, 200, "255,136,0");

        await _page.ClickAsync("#extract");
        var bitmap = _page.Locator("#bitmap");
        await bitmap.WaitForAsync();
        Assert.StartsWith("data:image/png;base64,", await bitmap.GetAttributeAsync("src"));
        // The extracted bitmap must be 400 pixels wide, and its pixel (60, 60) must have the same
        // grey as canvas point (300, 300).
        Assert.Equal("400,153,153,153", await bitmap.EvaluateAsync<string>(@"img => {
            const c = document.createElement('canvas'); c.width = img.naturalWidth; c.height = img.naturalHeight;
            const ctx = c.getContext('2d'); ctx.drawImage(img, 0, 0);
            return [img.naturalWidth, ...Array.from(ctx.getImageData(60, 60, 1, 1).data.slice(0, 3))].join(); }"));

        // The SVG's markup is expected inline in the page, with its circle's fill attribute
        // present.
        Assert.Equal("#2a7ae2", await _page.Locator("#sample-svg circle").GetAttributeAsync("fill"));

        // After remove-all, both element spots show the background colour.
        await _page.ClickAsync("#remove-all");
        await ExpectPixel(1000, 200, "208,228,240");
        await ExpectPixel(300, 300, "208,228,240");
    }
}
