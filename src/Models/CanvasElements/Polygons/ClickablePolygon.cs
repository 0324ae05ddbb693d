/*
 * A polygon that runs async callbacks on single and double clicks that land inside it, and fills
 * with FocusedColor while the cursor hovers over it. Each handler returns true when it consumed
 * the event and does nothing while alreadyCatched is true. Hover state lives in _focused, which
 * mouse moves set and mouse-out clears. AsBeenUpdated is called only when that state flips, so a
 * redraw is requested once on entering and once on leaving, not on every move.
 */
using System;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Polygons
{
    public class ClickablePolygon : Polygon, IClickableCanvasElement, IMouseMoveCanvasElement, IMouseOutCanvasElement
    {
        #region Field

        /// <summary>
        /// True while the cursor is over the polygon; the Color getter reads it.
        /// </summary>
        private bool _focused;

        public delegate Task OnClickEvent(ClickablePolygon polygon);

        #endregion
        #region Properties

        public OnClickEvent OnClickCallback { get; set; }
        public OnClickEvent OnDblClickCallback { get; set; }

        public override string Color
        {
            // The base color is left untouched, so it shows again as soon as focus is lost.
            get => _focused ? FocusedColor : base.Color;
            set => base.Color = value;
        }
        public string FocusedColor { get; set; } = "#FF0000BB";

        #endregion
        #region Constructor

        public ClickablePolygon()
        {
        }

        public ClickablePolygon(ManagedCanvas canvas) : base(canvas)
        {
        }
        #endregion

        #region Implementation
        public async Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            // Without a callback the click is not consumed, even inside the polygon, so other
            // elements can still take it.
            if (!alreadyCatched && OnClickCallback != null && this.IsInside(x, y, canvas))
            {
                await this.OnClickCallback(this);
                return true;
            }
            return false;
        }

        public async Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (!alreadyCatched && OnDblClickCallback != null && this.IsInside(x, y, canvas))
            {
                await this.OnDblClickCallback(this);
                return true;
            }
            return false;
        }

        public async Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (!alreadyCatched && this.IsInside(x, y, canvas))
            {
                if (!_focused)
                {
                    AsBeenUpdated();
                }
                _focused = true;
                return true;
            }

            // Reached when the cursor is outside or alreadyCatched is true, so a covered polygon
            // also loses its highlight.
            if (_focused)
            {
                AsBeenUpdated();
            }

            _focused = false;
            return false;
        }

        public async Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched)
        {
            // Returns true only if a highlight was actually removed.
            bool ret = false;
            if (_focused)
            {
                AsBeenUpdated();
                ret = true;
            }
            _focused = false;
            return ret;
        }
        #endregion
    }
}
