/*
 * An axis-aligned rectangle that can be resized by dragging its corner anchors and moved by
 * dragging its body. The bounds _left, _top, _right and _bottom are the real state, and
 * UpdatePoints copies them into four fixed corner Points kept in _vertices. Mouse down on a corner
 * selects it for resizing. Otherwise a press inside the body starts a move and records the cursor
 * position. Mouse moves then change the bounds tied to the selected corner, or shift all four
 * bounds by the cursor offset. Mouse up or mouse out ends both modes.
 */
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Polygons
{
    public class ResizableRectangle : Polygon, IMouseDownUpCanvasElement, IClickableCanvasElement, IMouseMoveCanvasElement, IMouseOutCanvasElement
    {
        #region Field
        /// <summary>
        /// True during a body move, from a mouse down inside the rectangle until mouse up or mouse
        /// out.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Bounds from which UpdatePoints sets the corners. They are not kept ordered, so _top can
        /// exceed _bottom after a resize.
        /// </summary>
        private double _left;
        private double _bottom;
        private double _right;
        private double _top;

        /// <summary>
        /// Corner points created once and kept in _vertices. They are changed in place and never
        /// replaced, so the identity checks in OnMouseMouse hold.
        /// </summary>
        private readonly Point _tl = new Point(0, 0);
        private readonly Point _tr = new Point(0, 0);
        private readonly Point _br = new Point(0, 0);
        private readonly Point _bl = new Point(0, 0);

        /// <summary>
        /// The last cursor position during a body move, used to work out the offset of each move.
        /// </summary>
        protected Point _previousDragAndDropPosition = new Point(0, 0);

        /// <summary>
        /// Rebuilt by UpdateEdges in corner order, closing edge (bl,tl) first.
        /// </summary>
        public List<Line> Edges = new List<Line>();

        private Point _selectedPoint;
        private Point _focusedPoint;

        public delegate Task OnUpdateEvent(ResizableRectangle polygon);
        #endregion

        #region Properties

        public OnUpdateEvent OnUpdate { get; set; }

        public double Top => _top;
        public double Left => _left;
        public double Right => _right;
        public double Bottom => _bottom;

        /// <summary>
        /// Math.Abs keeps these non-negative when a corner is dragged past its opposite: top 100
        /// and bottom 50 give a Height of 50.
        /// </summary>
        public double Height => Math.Abs(_bottom - _top);
        public double Width => Math.Abs(_right - _left);

        public long AnchorSize { get; set; } = 40;
        public string AnchorColor { get; set; } = "red";
        public string FocusedAnchorColor { get; set; } = "#FFFF00";

        public long AddAnchorSize { get; set; } = 50;
        public string AddAnchorColor { get; set; } = "#008000";
        public string AddAnchorTextColor { get; set; } = "#FFFFFF";
        public double AddAnchorTextSize { get; set; } = 50;

        public bool TopLevelOnEdit { get; set; } = true;
        #endregion
        #region Constructor

        /// <summary>
        /// The arguments come in the order top, bottom, left, right.
        /// </summary>
        public ResizableRectangle(double top, double bottom, double left, double right) : base()
        {
            _left = left;
            _right = right;
            _top = top;
            _bottom = bottom;

            // Replaces the empty default list with the four corners; each Add raises the list
            // update.
            _vertices.Clear();

            _vertices.Add(_tl);
            _vertices.Add(_tr);
            _vertices.Add(_br);
            _vertices.Add(_bl);
            // The corners start at (0,0) and get their coordinates here, once they are already in
            // the list.
            UpdatePoints();

            UpdateEdges();
            _vertices.HasBeenEdited = true;
        }

        private void UpdatePoints()
        {
            _tl.X = _left;
            _tl.Y = _top;
            _bl.X = _left;
            _bl.Y = _bottom;
            _br.X = _right;
            _br.Y = _bottom;
            _tr.X = _right;
            _tr.Y = _top;
        }

        public ResizableRectangle(ManagedCanvas canvas) : base(canvas)
        {
            // Takes the bounds from corners 0 (top-left) and 2 (bottom-right) of the base square,
            // then swaps the square's points for the four fixed corners.
            List<Point> centeredSquare = GetCenteredSquareVertices(canvas);
            _left = centeredSquare[0].X;
            _top = centeredSquare[0].Y;
            _right = centeredSquare[2].X;
            _bottom = centeredSquare[2].Y;

            _vertices.Clear();
            _vertices.Add(_tl);
            _vertices.Add(_tr);
            _vertices.Add(_br);
            _vertices.Add(_bl);
            UpdatePoints();
            UpdateEdges();
            _vertices.HasBeenEdited = true;
        }
        #endregion

        #region Implementation

        public void UpdateEdges()
        {
            _vertices.HasBeenEdited = true;
            AsBeenUpdated();
            Edges.Clear();
            if (Vertices.Count <= 1) return;

            Point last = this.Vertices.Last();

            foreach (Point point in Vertices)
            {
                Edges.Add(new Line(last, point));
                last = point;
            }
        }

        public override async Task Draw(ManagedCanvas canvas)
        {
            if (canvas.CanvasContext == null) return;

            await base.Draw(canvas);
            double scaledAnchorSize = AnchorSize;

            foreach (Point point in Vertices)
            {
                await canvas.CanvasContext.SetFillStyleAsync(AnchorColor);

                if (point == _focusedPoint)
                {
                    await canvas.CanvasContext.SetFillStyleAsync(FocusedAnchorColor);
                }

                await canvas.CanvasContext.FillRectAsync(point.X - (scaledAnchorSize / 2), point.Y - (scaledAnchorSize / 2), scaledAnchorSize, scaledAnchorSize);
            }
        }

        private bool IsOverPointAnchor(double x, double y, Point point, double anchorSize, ManagedCanvas canvas)
        {
            double halfSize = anchorSize / 2;
            return x >= point.X - halfSize && x <= point.X + halfSize && y >= point.Y - halfSize && y <= point.Y + halfSize;
        }

        public async Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched) return false;

            // Corner anchors are checked first, so a press on a corner starts a resize, not a
            // move.
            foreach (Point point in Vertices)
            {
                if (IsOverPointAnchor(x, y, point, AnchorSize, canvas))
                {
                    if (this.TopLevelOnEdit)
                    {
                        await canvas.AddOrUpdateCanvasElement(this);
                    }
                    AsBeenUpdated();
                    _selectedPoint = point;
                    return true;
                }
            }

            // A press off the corners starts a move only if it is inside; the position is recorded
            // either way.
            _isSelected = IsInside(x, y, canvas);

            _previousDragAndDropPosition.X = x;
            _previousDragAndDropPosition.Y = y;

            return _isSelected;
        }

        public async Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (_selectedPoint != null)
            {
                _focusedPoint = _selectedPoint;

                // Each corner is tied to one horizontal and one vertical bound: dragging _br to
                // (400,300) sets _bottom to 300 and _right to 400 and leaves _top and _left alone.
                if (_selectedPoint == _tl || _selectedPoint == _tr)
                {
                    _top = y;
                }
                else
                {
                    _bottom = y;
                }


                if (_selectedPoint == _br || _selectedPoint == _tr)
                {
                    _right = x;
                }
                else
                {
                    _left = x;
                }

                // UpdatePoints moves the corner objects in place, which the list does not observe,
                // so HasBeenEdited is set by hand below.
                UpdatePoints();
                if (OnUpdate != null)
                {
                    await OnUpdate(this);
                }
                _vertices.HasBeenEdited = true;
                AsBeenUpdated();
                return true;
            }

            bool hasChanged = false;
            // Requests a redraw when an earlier highlight is being cleared.
            if (_focusedPoint != null) AsBeenUpdated();
            _focusedPoint = null;

            foreach (Point point in Vertices)
            {
                // Hover uses the AddAnchorSize square, larger by default than the AnchorSize used
                // for presses; the last matching corner wins.
                if (IsOverPointAnchor(x, y, point, AddAnchorSize, canvas))
                {
                    _focusedPoint = point;
                    AsBeenUpdated();
                    hasChanged = true;
                }
            }

            if (_isSelected)
            {
                // Offsets are previous minus current and are then subtracted, so the rectangle
                // follows the cursor: from (100,100) to (110,95), deltaX is -10 and deltaY is 5,
                // so left and right grow by 10 and top and bottom shrink by 5.
                double deltaX = _previousDragAndDropPosition.X - x;
                double deltaY = _previousDragAndDropPosition.Y - y;
                _left -= deltaX;
                _top -= deltaY;
                _bottom -= deltaY;
                _right -= deltaX;

                // Stored on every move so that each offset covers only the latest step.
                _previousDragAndDropPosition.X = x;
                _previousDragAndDropPosition.Y = y;

                UpdatePoints();
                UpdateEdges();
                hasChanged = true;
            }

            return hasChanged;
        }

        public async Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            // Ends any body move; returns true only when a corner resize ends.
            _isSelected = false;
            bool ret = false;
            if (_selectedPoint != null)
            {
                ret = true;
            }
            _selectedPoint = null;
            return ret;
        }

        public async Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched)
        {
            // Ends moves and resizes and reports whether a resize or a highlight was cleared.
            _isSelected = false;
            bool ret = false;
            if (_selectedPoint != null || _focusedPoint != null)
            {
                ret = true;
            }
            _selectedPoint = null;
            _focusedPoint = null;
            return ret;
        }

        public async Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            // Click and double click are never consumed.
            return false;
        }

        public async Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            return false;
        }
        #endregion
    }
}
