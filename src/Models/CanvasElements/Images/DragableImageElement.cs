/*
 * Makes an image draggable and removable. A mouse down inside the square focuses it and records
 * the pointer, each move while focused shifts Center by the pointer delta, and mouse up or leaving
 * the canvas ends the drag. A double click inside can remove it from the canvas after notifying
 * OnRemove. Handlers skip events already caught by another element, except mouse up and out, which
 * always end the drag.
 */
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Images
{
    public class DragableImageElement : ImageElement, IMouseMoveCanvasElement, IMouseDownUpCanvasElement, IMouseOutCanvasElement, IClickableCanvasElement
    {
        public delegate Task OnUpdateEvent(DragableImageElement polygon);

        public OnUpdateEvent? OnUpdate { get; set; }
        public OnUpdateEvent? OnRemove { get; set; }

        /// <summary>
        /// True between a mouse down inside the image and the next mouse up or out; moves drag the
        /// image only while it is set.
        /// </summary>
        public bool _focused = false;

        /// <summary>
        /// Last pointer position seen during a drag, updated in place after each move.
        /// </summary>
        Point _previousDragAndDropPosition = new(0, 0);

        public async Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return false;
            }
            if (IsInside(x, y, canvas))
            {
                _focused = true;
                if (TopLevelOnDrag)
                {
                    // The element is re-added with keepPosition false and without drawing, then
                    // flagged so the next render redraws it.
                    await canvas.AddOrUpdateCanvasElement(this, keepPosition: false, draw: false);

                    AsBeenUpdated();
                }
                _previousDragAndDropPosition.X = x;
                _previousDragAndDropPosition.Y = y;
                return true;
            }
            return false;
        }

        public async Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return false;
            }
            if (_focused)
            {
                // Without a Center the drag does nothing and the move is not claimed.
                if (Center != null)
                {
                    // Example: previous (100, 50) and pointer (110, 45) move Center by +10 and -5.
                    // The existing Center instance is changed in place.
                    Center.X -= _previousDragAndDropPosition.X - x;
                    Center.Y -= _previousDragAndDropPosition.Y - y;
                    AsBeenUpdated();
                    if (OnUpdate != null)
                    {
                        await OnUpdate(this);
                    }
                    _previousDragAndDropPosition.X = x;
                    _previousDragAndDropPosition.Y = y;

                    return true;
                }
            }
            return false;
        }

        public bool RemoveOnDblClick { get; set; } = true;

        public async Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched)
        {
            //stop dragging and drawing if user cursor leaves the canvas
            _focused = false;
            return true;
        }

        /// <summary>
        /// Ignores alreadyCatched so that a drag always ends; the event is claimed only if the
        /// element was dragging.
        /// </summary>
        public async Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            var catched = false;
            if (_focused)
            {
                catched = true;
            }

            //stop drawing or dragging in any case!
            _focused = false;

            return catched;
        }

        public async Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return false;
            }
            if (IsInside(x, y, canvas))
            {
                return true;
            }
            return false;
        }

        public async Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched)
            {
                return false;
            }
            if (IsInside(x, y, canvas))
            {
                // The double click is claimed even when removal is off; OnRemove runs before the
                // element leaves the canvas.
                if (RemoveOnDblClick)
                {
                    if (OnRemove != null)
                    {
                        await OnRemove(this);
                    }
                    await canvas.RemoveCanvasElement(this, draw: false);
                }
                return true;
            }
            return false;
        }

        public bool TopLevelOnDrag { get; set; } = true;
    }
}
