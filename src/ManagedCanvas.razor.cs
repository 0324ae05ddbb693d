/*
 * Hosts a BECanvas inside a scaled container and draws two ordered lists of canvas elements onto
 * it through a 2D context. The first render wires up the JavaScript references, a resize observer
 * that calls Rescale, the background image and the scale, and then draws. When the background is
 * stale, Draw paints BackgroundRender, the background image and the background elements, saves the
 * result as a PNG image in background, and then draws the foreground elements. Otherwise it
 * repaints that saved image and draws the foreground elements over it. One semaphore guards both
 * drawing and changes to the lists, and mouse events go to the elements that implement the
 * matching handler interface, with each pass followed by Draw.
 */
using Blazor.Extensions;
using Blazor.Extensions.Canvas;
using Blazor.Extensions.Canvas.Canvas2D;
using Blazor.ManagedGraphics.Extents;
using Blazor.ManagedGraphics.Helpers;
using Blazor.ManagedGraphics.JsInterop;
using Blazor.ManagedGraphics.Models.CanvasElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics
{
    public class ManagedCanvas : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Internal canvas size in pixels when there is no background image; with an image, this is
        /// the box that InitializeBackgroundImg fits the image into.
        /// </summary>
        [Parameter()] public long DefaultInternalWidth { get; set; } = 2000;
        [Parameter()] public long DefaultInternalHeight { get; set; } = 2000;

        [Parameter()] public string? BackgroundSrc { get; set; } = null;
        [Parameter()] public ScalingMode ScalingMode { get; set; } = ScalingMode.BOTH;
        [Parameter()] public BackgroundRenderMethod? BackgroundRender { get; set; }
        /// <summary>
        /// The internal sizes stay null until a background initialization runs, and until then
        /// these fall back to the defaults.
        /// </summary>
        public long CurrentInternalWidth => _internalWidth ?? DefaultInternalWidth;
        public long CurrentInternalHeight => _internalHeight ?? DefaultInternalHeight;

        [Parameter()]
        public RenderFragment? Loading { get; set; } = null;

        /// <summary>
        /// Foreground elements, drawn in list order on every Draw, so later entries cover earlier
        /// ones.
        /// </summary>
        private List<ICanvasElement> _elements = new List<ICanvasElement>();

        /// <summary>
        /// Background elements are drawn only when the background snapshot is rebuilt, and from
        /// then on they are part of that saved image.
        /// </summary>
        private List<IBackgroundCanvasElement> _backgroundElements = new List<IBackgroundCanvasElement>();

        private bool _forceLoading = false;

        /// <summary>
        /// Starts true, so the first Draw builds the background snapshot. It is set again whenever
        /// the background image or a background element changes.
        /// </summary>
        private bool _drawBackground = true;

        /// <summary>
        /// Keeps the canvas hidden while the snapshot is stale or loading is forced. This value
        /// reaches the page only through the style that Rescale writes, which is why Draw calls
        /// Rescale after clearing _drawBackground.
        /// </summary>
        private string _display => _drawBackground || _forceLoading ? "none" : "block";

        private IJSObjectReference? _backgroundImg;

        private long? _internalWidth;
        private long? _internalHeight;

        /// <summary>
        /// A fixed culture makes the doubles in _style use a dot separator. Under a culture with a
        /// decimal comma, 812.5 would print as 812,5, which CSS does not read as a number.
        /// </summary>
        private CultureInfo _cssCultureInfo = CultureInfo.CreateSpecificCulture("en-US");

        /// <summary>
        /// Sizes the inner container from the scaled internal size along the chosen axis. With
        /// ScalingMode.WIDTH, an internal height of 2000 and a ScaleRatio of 0.4 give
        /// width:100%;height:800px. HEIGHT mirrors this on the width, and any other mode fills both
        /// axes.
        /// </summary>
        private string _style
        {
            get
            {
                if (ScalingMode == ScalingMode.WIDTH)
                {
                    return $"width:100%;height:{(CurrentInternalHeight * ScaleRatio).ToString(_cssCultureInfo)}px;display:flex;align-content:center;justify-content:center;align-items:center;overflow:hidden;";
                }
                else if (ScalingMode == ScalingMode.HEIGHT)
                {
                    return $"width:{(CurrentInternalWidth * ScaleRatio).ToString(_cssCultureInfo)}px;height:100%;display:flex;align-content:center;justify-content:center;align-items:center;overflow:hidden;";
                }
                else
                {
                    return $"width:100%;height:100%;display:flex;align-content:center;justify-content:center;align-items:center;overflow:hidden;";
                }
            }
        }

        ElementReference _containerDiv;
        IJSObjectReference? _jsContainerDiv;
        IJSObjectReference? _jsCanvas;


        [Inject]
        private IJSRuntime? _js { get; set; }

        public BECanvas? Canvas { get; set; }

        private Canvas2DContext? _canvasContext;

        /// <summary>
        /// Set by Rescale and read by _style on the next render.
        /// </summary>
        public double ScaleRatio = 1;

        public Canvas2DContext? CanvasContext => _canvasContext;

        private double _containerHeight;
        private double _containerWidth;


        private DomHelper? _domHelper;

        public DomHelper? DomHelper => _domHelper;

        public IJSRuntime? JsRuntime => _js;

        /// <summary>
        /// Created here so it exists before OnAfterRenderAsync runs. Draw, Rescale and
        /// InitializeBackgroundImg stop early while it is null, so once DisposeAsync clears it they
        /// do nothing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            _domHelper = new DomHelper(_js!);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                await OnFirstRenderAsync();
            }
        }


        /// <summary>
        /// Stays false until the first render's setup and first draw finish; until then,
        /// SetParametersAsync only stores the new values.
        /// </summary>
        public bool _rendered { get; set; } = false;
        public bool Disposed { get; private set; } = false;
        /// <summary>
        /// Lets the next Draw run even when no element reports NeedToRedraw and the background is
        /// current. Draw clears it before taking the lock.
        /// </summary>
        public bool ForceRedraw { get; set; } = false;

        /// <summary>
        /// Must run after the first render, because _containerDiv and Canvas are set by the
        /// reference captures in BuildRenderTree. The order matters: Rescale needs the container
        /// and canvas references, and Draw needs the 2D context.
        /// </summary>
        protected async Task OnFirstRenderAsync()
        {
            if (_domHelper == null)
                throw new ArgumentNullException(nameof(_domHelper));
            if (Canvas == null)
                throw new ArgumentNullException(nameof(Canvas));

            _dotNetRef = DotNetObjectReference.Create(this);
            _jsContainerDiv = await _domHelper.GetIJSObjectReference(_containerDiv);
            // The observer calls the JSInvokable Rescale through _dotNetRef whenever the container
            // is resized, until the container leaves the page.
            await _domHelper.RegisterResizeObserver<ManagedCanvas>(_jsContainerDiv!, _dotNetRef);
            _jsCanvas = await _domHelper.GetIJSObjectReference(Canvas.CanvasReference);
            // A browser fires drop only on an element whose dragover default is cancelled, so both
            // defaults are prevented on the canvas itself as well as on its container.
            await _domHelper.SetAttribute<string>(_jsCanvas, "ondragover", "event.preventDefault()");
            await _domHelper.SetAttribute<string>(_jsCanvas, "ondrop", "event.preventDefault()");
            _canvasContext = await Canvas.CreateCanvas2DAsync();
            
            await InitializeBackgroundImg();
            await Rescale();

            await Draw();
            _rendered = true;
        }

        private DotNetObjectReference<ManagedCanvas>? _dotNetRef;

        /// <summary>
        /// Has one slot. Draw holds it for the whole drawing pass, and the element methods hold it
        /// while they change the lists, so those changes never land in the middle of a draw.
        /// </summary>
        private SemaphoreSlim _drawSemaphore = new SemaphoreSlim(1);
        private SemaphoreSlim _initBackgroundSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Takes the semaphore and releases it at once, so this returns once no background
        /// initialization is running, without blocking later ones.
        /// </summary>
        public async Task WaitUntilBackgroundInitilized()
        {
            await _initBackgroundSemaphore.WaitAsync();
            _initBackgroundSemaphore.Release();
        }

        public async Task WaitUntilDrawFinished()
        {
            await _drawSemaphore.WaitAsync();
            _drawSemaphore.Release();
        }

        /// <summary>
        /// The one-millisecond delay yields so that the requested render can run before the caller
        /// continues.
        /// </summary>
        public async Task ForceLoading(bool forceLoading)
        {
            _forceLoading = forceLoading;
            StateHasChanged();
            await Task.Delay(1);
        }

        /// <summary>
        /// Does nothing before the component is initialized or after disposal. With a source, the
        /// internal size becomes the image size times the ratio CalculationsHelper returns for the
        /// default box, truncated to whole pixels; a ratio of 0.5 turns a 3000 by 1000 image into
        /// 1500 by 500. Without a source, the default size is restored.
        /// </summary>
        public async Task InitializeBackgroundImg()
        {
            if (_domHelper == null)
                return;

            await _initBackgroundSemaphore.WaitAsync();
            try
            {
                // The old image is kept here so it can be released after the new one is in place.
                var previousImg = _backgroundImg;
                if (BackgroundSrc != null)
                {
                    _backgroundImg = await _domHelper.CreateAndLoadImage(BackgroundSrc);
                    var imgHeight = await _domHelper.GetProperty<double>(_backgroundImg, "height");
                    var imgWidth = await _domHelper.GetProperty<double>(_backgroundImg, "width");
                    var scale = CalculationsHelper.CalculateRationFromContainerDimensions(DefaultInternalHeight, DefaultInternalWidth, imgHeight, imgWidth);
                    _internalHeight = (long)(imgHeight * scale);
                    _internalWidth = (long)(imgWidth * scale);
                }
                else
                {

                    _backgroundImg = null;
                    _internalHeight = DefaultInternalHeight;
                    _internalWidth = DefaultInternalWidth;

                }
                // Marks the snapshot stale so the next Draw repaints the background with the new
                // image and size.
                _drawBackground= true;

                // The replaced image is released once no draw in progress can still use it.
                if (previousImg != null)
                {
                    await WaitUntilDrawFinished();
                    await previousImg.DisposeAsync();
                }
            }
            finally
            {
                // Released even when the image fails to load, so later initializations can run.
                _initBackgroundSemaphore.Release();
            }

            // Runs after the lock is released, so the scale follows the new internal size.
            await Rescale();
        }


        /// <summary>
        /// Called by the resize observer and after each change to the internal size or the
        /// background. It does nothing until the first render has set the references, or after
        /// disposal. It reads the container size, computes the ratio for ScalingMode and writes it
        /// as a CSS scale on the canvas with invariant formatting. The re-render then resizes the
        /// container through _style.
        /// </summary>
        [JSInvokable]
        public async Task Rescale()
        {
            if (_domHelper == null || _jsContainerDiv == null || _jsCanvas == null)
                return;
            _containerHeight = await _domHelper.GetProperty<long>(_jsContainerDiv, "offsetHeight");
            _containerWidth = await _domHelper.GetProperty<long>(_jsContainerDiv, "offsetWidth");
            var scale = CalculationsHelper.CalculateRationFromContainerDimensions(_containerHeight, _containerWidth, CurrentInternalHeight, CurrentInternalWidth, ScalingMode);
            ScaleRatio = scale;
            await _domHelper.SetAttribute<string>(_jsCanvas, "style", $"scale:{scale.ToString(CultureInfo.InvariantCulture)}; display:{_display}");
            StateHasChanged();
        }

        /// <summary>
        /// Reversed so that the element drawn last, and therefore on top, sees an event first.
        /// </summary>
        private List<T> GetElementsByType<T>()
            where T: ICanvasElement
        {
            return _elements.Where(e => e is T).Select(e => (T)e).Reverse().ToList();
        }

        /// <summary>
        /// forceDrawBackgroud marks the snapshot stale even when this draw returns early, so a
        /// later Draw still rebuilds it.
        /// </summary>
        public async Task Draw(bool forceDrawBackgroud = false)
        {
            if(forceDrawBackgroud)
            {
                _drawBackground = true;
            }

            if (_domHelper == null || _canvasContext == null)
                return;

            // There is nothing to do when no element asks for a redraw, the snapshot is current
            // and no redraw was forced.
            if (!_elements.Any(e => e.NeedToRedraw) && ! _drawBackground && ! ForceRedraw)
                return;

            ForceRedraw = false;

            // Waits at most one millisecond. If another draw or a list change holds the semaphore,
            // this call returns without drawing instead of queueing.
            if (! await _drawSemaphore.WaitAsync(1)){
                return;
            }
            try
            {
                // Rebuild: BackgroundRender paints first on the cleared canvas, then the
                // background image and the background elements are drawn over it in one batch.
                if (_drawBackground)
                {
                    await _canvasContext.ClearRectAsync(0, 0, CurrentInternalWidth, CurrentInternalHeight);
                    if (BackgroundRender != null)
                    {
                        await BackgroundRender(_jsCanvas!);
                    }
                    await _canvasContext.BeginBatchAsync();

                    if (_backgroundImg != null)
                    {
                        await _canvasContext.DrawImageAsync(_backgroundImg, 0, 0, CurrentInternalWidth, CurrentInternalHeight);
                    }
                    foreach (var element in _backgroundElements)
                    {
                        await element.Draw(this);
                    }

                    await _canvasContext.EndBatchAsync();
                    // The finished background is read back as a PNG data URL and loaded as an
                    // image. Later draws can then restore it with a single DrawImage instead of
                    // redrawing every background element.
                    var imgBase64 = await _jsCanvas!.InvokeAsync<string>("toDataURL", "image/png");
                    // The previous snapshot is disposed before replacement so its JavaScript image
                    // is released.
                    if (background != null)
                    {
                        await background.DisposeAsync();
                    }
                    background = await _domHelper.CreateAndLoadImage(imgBase64);
                    // Cleared before Rescale so that the style Rescale writes shows the canvas
                    // again and the next render drops the loading content.
                    _drawBackground = false;
                    await Rescale();
                    // Both branches leave a batch open for the foreground loop, and the
                    // EndBatchAsync after that loop closes it.
                    await _canvasContext.BeginBatchAsync();
                }
                else
                {
                    // Fast path: clear the canvas and paint the saved snapshot, then draw the
                    // foreground on top.
                    await _canvasContext.BeginBatchAsync();
                    await _canvasContext.ClearRectAsync(0, 0, CurrentInternalWidth, CurrentInternalHeight);
                    await _canvasContext.DrawImageAsync(background, 0, 0, CurrentInternalWidth, CurrentInternalHeight);
                }

                foreach (var element in _elements)
                {
                    await element.Draw(this);
                }
                await _canvasContext.EndBatchAsync();
            }
            catch (Exception)
            {
                // After disposal, failures from the torn-down interop are swallowed; before
                // disposal they propagate. Either way, the finally block releases the semaphore.
                if (!Disposed)
                    throw;
                return;
            }
            finally
            {
                _drawSemaphore.Release(1);
            }
           

        }
        /// <summary>
        /// Snapshot image from the last background rebuild; Draw replaces it on each rebuild.
        /// </summary>
        IJSObjectReference background;

        /// <summary>
        /// DidParameterChange compares against the current value, so it must run before the base
        /// call overwrites BackgroundSrc. After the first render, a new source reloads the
        /// background, and Rescale and Draw follow any parameter change, such as a new ScalingMode.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            var backgroundSrcUpdated = parameters.DidParameterChange(nameof(BackgroundSrc), BackgroundSrc);
            await base.SetParametersAsync(parameters);
            if (!_rendered)
                return;
            

            if(backgroundSrcUpdated)
            {
                await InitializeBackgroundImg();
            }
            await Rescale();

            await Draw();
        }

        /// <summary>
        /// Matches elements by Id in both lists and moves an element to the other list when its
        /// kind changes. With keepPosition, an existing entry is replaced in place and keeps its
        /// draw order. Otherwise the element is appended, so it is drawn last and is the first to
        /// receive events. Any change to the background list marks the snapshot stale.
        /// </summary>
        public async Task<ICanvasElement> AddOrUpdateCanvasElement(ICanvasElement element, bool keepPosition = true, bool draw = true)
        {

            // Waits without a time limit, unlike Draw, so a change is not dropped while a draw is
            // running.
            await _drawSemaphore.WaitAsync();

            if (element is IBackgroundCanvasElement bgElement)
            {
                if (keepPosition)
                {
                    _elements.RemoveAll(e => e.Id == bgElement.Id);
                    var index = _backgroundElements.FindIndex(e => e.Id == bgElement.Id);
                    if(index >= 0)
                    {
                        _backgroundElements[index] = bgElement;
                    }
                    else
                    {
                        _backgroundElements.Add(bgElement);
                    }
                  
                }
                else
                {
                    _elements.RemoveAll(e => e.Id == bgElement.Id);
                    _backgroundElements.RemoveAll(e => e.Id == bgElement.Id);
                    _backgroundElements.Add(bgElement);
                }
                _drawBackground = true;
                await Rescale();
            }
            else
            {
                if (keepPosition)
                {
                    if (_backgroundElements.RemoveAll(e => e.Id == element.Id) > 0)
                    {
                        _drawBackground = true;
                        await Rescale();
                    }
                    var index = _elements.FindIndex(e => e.Id == element.Id);
                    if (index >= 0)
                    {
                        _elements[index] = element;
                    }
                    else
                    {
                        _elements.Add(element);
                    }
                }
                else
                {
                    if (_backgroundElements.RemoveAll(e => e.Id == element.Id) > 0)
                    {
                        _drawBackground = true;
                        await Rescale();
                    }
                    _elements.RemoveAll(e => e.Id == element.Id);
                    _elements.Add(element);
                }
            }
           

            // AsBeenUpdated is called before the lock is released, while the lists already hold
            // the element.
            element.AsBeenUpdated();
            // Released before Draw runs, because Draw takes the semaphore itself and would
            // otherwise give up after one millisecond.
            _drawSemaphore.Release();

            if (draw)
            {
                await Draw();
            }
            return element;
        }

        /// <summary>
        /// Removes the element by Id from both lists and returns whether anything was removed.
        /// </summary>
        public async Task<bool> RemoveCanvasElement(ICanvasElement element, bool draw = true)
        {
            await _drawSemaphore.WaitAsync();
            var res = _elements.RemoveAll(e => e.Id == element.Id);
            var resBg = _backgroundElements.RemoveAll(e => e.Id == element.Id);
            if (resBg > 0)
            {
                _drawBackground = true;
                await Rescale();
            }
            res += resBg;
            _drawSemaphore.Release();
            if (res > 0)
            {
                // Needed because the removed element is no longer in the list, so Draw's
                // NeedToRedraw check could not see that the canvas must change.
                ForceRedraw = true;
                if (draw)
                {
                    await Draw();
                }
            }
                return res > 0;
        }

        /// <summary>
        /// Foreground elements are always removed. Background elements go only when
        /// removeBackgroundElements is true, since that flag is the predicate for every element.
        /// When only foreground elements are removed, the saved snapshot is reused.
        /// </summary>
        public async Task<bool> RemoveAllCanvasElements(bool removeBackgroundElements = true,bool draw = true)
        {
            await _drawSemaphore.WaitAsync();
            var res = _elements.RemoveAll(e => true);
            var resBg = _backgroundElements.RemoveAll(e => removeBackgroundElements);
            if (resBg > 0)
            {
                _drawBackground = true;
                await Rescale();
            }
            res += resBg;
            _drawSemaphore.Release();
            if (res > 0)
            {
                ForceRedraw = true;
                if (draw)
                {
                    await Draw();
                }
            }
            return res > 0;
        }
        

        /// <summary>
        /// Declared async void because the canvas callbacks are plain Actions. Every element is
        /// called and told whether an earlier one took the event.
        /// </summary>
        private async void OnMouseMove(MouseEventArgs args)
        {

            var x = args.OffsetX;
            var y = args.OffsetY;
            var alreadyMouseMove = false;
            foreach (var el in GetElementsByType<IMouseMoveCanvasElement>())
            {
                // The handler runs before the OR, so every element is called even after one has
                // handled the event. If three handlers return false, true and false, they receive
                // false, false and true.
                alreadyMouseMove = await el.OnMouseMouse(x, y, this, alreadyMouseMove) || alreadyMouseMove;
            }

            // Draw returns early unless a handler left an element needing a redraw or another
            // redraw is pending.
            await this.Draw();
        }
        private async void OnMouseClick(MouseEventArgs args)
        {
            var x = args.OffsetX;
            var y = args.OffsetY;
            var alreadyMouseClick = false;
            // Click and double-click both go to IClickableCanvasElement implementations, each
            // through its own method.
            foreach (var el in GetElementsByType<IClickableCanvasElement>())
            {
                alreadyMouseClick = await el.OnMouseClick(x, y, this, alreadyMouseClick) || alreadyMouseClick;
            }
            await this.Draw();
        }
        private async void OnMouseDblClick(MouseEventArgs args)
        {
            var x = args.OffsetX;
            var y = args.OffsetY;
            var alreadyMouseDblClick = false;
            foreach (var el in GetElementsByType<IClickableCanvasElement>())
            {
                alreadyMouseDblClick = await el.OnMouseDblClick(x, y, this, alreadyMouseDblClick) || alreadyMouseDblClick;
            }
            await this.Draw();
        }
        private async void OnMouseUp(MouseEventArgs args)
        {
            var x = args.OffsetX;
            var y = args.OffsetY;

            var alreadyMouseUp = false;
            // Mouse down and mouse up both go to the same IMouseDownUpCanvasElement set.
            foreach (var el in GetElementsByType<IMouseDownUpCanvasElement>())
            {
                alreadyMouseUp = await el.OnMouseUp(x, y, this, alreadyMouseUp) || alreadyMouseUp;
            }
            await this.Draw();
        }

        private async void OnMouseDown(MouseEventArgs args)
        {
            var x = args.OffsetX;
            var y = args.OffsetY;
            var alreadyMouseDown = false;
            foreach (var el in GetElementsByType<IMouseDownUpCanvasElement>())
            {
                alreadyMouseDown = await el.OnMouseDown(x, y, this, alreadyMouseDown) || alreadyMouseDown;
            }
            await this.Draw();
        }

        private async void OnMouseOut(MouseEventArgs args)
        {
            var x = args.OffsetX;
            var y = args.OffsetY;
            var alreadyMouseOut = false;
            // Mouse-out handlers receive only the canvas and the flag, with no coordinates.
            foreach (var el in GetElementsByType<IMouseOutCanvasElement>())
            {
                alreadyMouseOut = await el.OnMouseOut(this, alreadyMouseOut) || alreadyMouseOut;
            }
            await this.Draw();
        }

        /// <summary>
        /// Called with the canvas reference during each background rebuild, after the clear and
        /// before the background image. Whatever it paints therefore lies beneath the image and the
        /// background elements.
        /// </summary>
        public delegate Task BackgroundRenderMethod(IJSObjectReference jsCanvas);

        public delegate Task OnDropEvent(DragEventArgs e, ManagedCanvas canvas);

        /// <summary>
        /// Invoked by OnDrop with the drag event and this component, after which Draw runs.
        /// </summary>
        public event OnDropEvent? OnDropHandler;

        public async void OnDrop(DragEventArgs arg)
        {
          
            if (OnDropHandler != null)
            {
                await OnDropHandler(arg, this);
            }
            await this.Draw();
        }
        public async void OnDragOver(DragEventArgs arg)
        {

        }
        public async void OnDragEnd(DragEventArgs arg)
        {

        }


        CancellationTokenSource source = new CancellationTokenSource();

        /// <summary>
        /// Passes the canvas reference and the region, in top, left, width, height order, plus the
        /// optional output size, on to DomHelper.
        /// </summary>
        public async Task<string> ExtractBitmap(double top, double left, double width, double height, double? renderWidth = null, double? renderHeight = null)
        {
            return await DomHelper.ExtractBitmap(_jsCanvas!,top,left, width,height, renderWidth, renderHeight);
        }

        /// <summary>
        /// Disposed makes Draw swallow failures. With _domHelper cleared, later Draw and Rescale
        /// calls return early. Disposing _dotNetRef leaves the browser no way to reach this component.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Disposed = true;
            _dotNetRef?.Dispose();
            _js = null;
            _jsCanvas = null;
            Canvas = null;
            _domHelper = null;
        }

        /// <summary>
        /// The outer div fills its parent and scrolls. The inner div is sized by _style and
        /// captured as _containerDiv for the resize observer and Rescale. The BECanvas keeps the
        /// full internal size, and the CSS scale set by Rescale shrinks it on screen.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "managed-canvas-container");
            builder.AddAttribute(2, "style", "width:100%;height:100%;display:flex;align-content:center;justify-content:center;align-items:center;overflow:auto;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", _style);
            builder.AddEventPreventDefaultAttribute(5, "ondragover", true);
            builder.AddEventPreventDefaultAttribute(6, "ondrop", true);
            builder.AddElementReferenceCapture(7, value => _containerDiv = value);
            // Shown while the snapshot is stale or loading is forced. When Loading is given, it
            // replaces the fixed bold text.
            if (_drawBackground || _forceLoading)
            {
                if (Loading != null)
                {
                    builder.AddContent(8, Loading);
                }
                else
                {
                    builder.AddMarkupContent(9, "<b>Chargement...</b>");
                }
            }
            builder.OpenComponent<BECanvas>(10);
            builder.AddAttribute(11, "Height", CurrentInternalHeight);
            builder.AddAttribute(12, "Width", CurrentInternalWidth);
            builder.AddAttribute(13, "OnMouseMove", new Action<MouseEventArgs>(OnMouseMove));
            builder.AddAttribute(14, "OnMouseDown", new Action<MouseEventArgs>(OnMouseDown));
            builder.AddAttribute(15, "OnMouseUp", new Action<MouseEventArgs>(OnMouseUp));
            builder.AddAttribute(16, "OnClick", new Action<MouseEventArgs>(OnMouseClick));
            builder.AddAttribute(17, "OnDblClick", new Action<MouseEventArgs>(OnMouseDblClick));
            builder.AddAttribute(18, "OnMouseOut", new Action<MouseEventArgs>(OnMouseOut));
            builder.AddAttribute(19, "OnDrop", new Action<DragEventArgs>(OnDrop));
            builder.AddAttribute(20, "OnDragOver", new Action<DragEventArgs>(OnDragOver));
            builder.AddAttribute(21, "OnDragEnd", new Action<DragEventArgs>(OnDragEnd));
            builder.AddComponentReferenceCapture(22, value => Canvas = (BECanvas)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
