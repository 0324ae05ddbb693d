/*
 * A polygon whose vertices can be dragged, added and removed with the mouse. UpdateEdges rebuilds
 * Edges from Vertices after each structural change, and the edges are used to find the one near
 * the cursor. Mouse down on a vertex anchor sets _selectedPoint, later moves drag that vertex, and
 * mouse up or mouse out ends the drag. Without a drag, moves track the hovered vertex and edge.
 * Clicking the "+" anchor at a focused edge's midpoint inserts a vertex there, and double clicking
 * a vertex removes it. Shape changes set HasBeenEdited so that Draw rebuilds the path.
 */
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Polygons
{
    public class EditablePolygon : Polygon, IMouseDownUpCanvasElement, IClickableCanvasElement, IMouseMoveCanvasElement, IMouseOutCanvasElement
    {
        #region Field

        /// <summary>
        /// The closing edges of the polygon: one per vertex once there are two or more vertices,
        /// and none otherwise.
        /// </summary>
        public List<Line> Edges = new List<Line>();

        /// <summary>
        /// The vertex being dragged, from mouse down on its anchor until mouse up or mouse out.
        /// </summary>
        private Point _selectedPoint;
        /// <summary>
        /// The vertex drawn in FocusedAnchorColor.
        /// </summary>
        private Point _focusedPoint;
        /// <summary>
        /// The edge whose midpoint shows the add anchor; null when there is none.
        /// </summary>
        private Line _focusedEdge;

        public delegate Task OnUpdateEvent(EditablePolygon polygon);

        #endregion

        #region Properties
        public OnUpdateEvent OnUpdate { get; set; }

        public override IList<Point> Vertices
        {
            get => base.Vertices;
            set
            {
                // Rebuilding the edges right after the list is replaced keeps Edges on the new
                // vertices and marks the path for rebuilding.
                base.Vertices = value;
                UpdateEdges();
            }
        }

        public long AnchorSize { get; set; } = 40;
        public string AnchorColor { get; set; } = "#FF5500";
        public string FocusedAnchorColor { get; set; } = "#FFFF00";

        public long AddAnchorSize { get; set; } = 50;
        public string AddAnchorColor { get; set; } = "#008000";
        public string AddAnchorTextColor { get; set; } = "#FFFFFF";
        public double AddAnchorTextSize { get; set; } = 50;

        public bool TopLevelOnEdit { get; set; } = true;

        #endregion

        #region Constructor

        public EditablePolygon() : base()
        {
            // Builds edges for the starting vertices: none for the empty default list, four for
            // the canvas-centered square.
            UpdateEdges();
            _vertices.HasBeenEdited = true;
        }

        public EditablePolygon(ManagedCanvas canvas) : base(canvas)
        {
            UpdateEdges();
            _vertices.HasBeenEdited = true;
        }
        #endregion

        #region Implementation

        public void UpdateEdges()
        {
            // Cleared because the old edge objects are discarded below.
            _focusedEdge = null;

            _vertices.HasBeenEdited = true;
            AsBeenUpdated();
            Edges.Clear();
            if (Vertices.Count <= 1) return;

            // Starting from the last vertex makes the first edge the closing one: vertices A, B, C
            // yield edges (C,A), (A,B), (B,C).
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

                // Each anchor is an AnchorSize square centered on its vertex; at 40 it reaches 20
                // to each side.
                await canvas.CanvasContext.FillRectAsync(point.X - (scaledAnchorSize / 2), point.Y - (scaledAnchorSize / 2), scaledAnchorSize, scaledAnchorSize);
            }

            // Draw new point
            if (_focusedEdge != null)
            {
                double scaledAddAnchorSize = AddAnchorSize;
                await canvas.CanvasContext.SetFillStyleAsync(AddAnchorColor);
                Point point = _focusedEdge.Center;
                await canvas.CanvasContext.FillRectAsync(point.X - (scaledAddAnchorSize / 2), point.Y - (scaledAddAnchorSize / 2), scaledAddAnchorSize, scaledAddAnchorSize);
                // Invariant culture keeps a dot as the decimal separator, so a size of 12.5 gives
                // "12.5px sans-serif" on any locale.
                await canvas.CanvasContext.SetFontAsync(AddAnchorTextSize.ToString(CultureInfo.InvariantCulture) + "px sans-serif");
                // Middle baseline with center alignment puts the "+" right on the edge midpoint.
                await canvas.CanvasContext.SetTextBaselineAsync(Blazor.Extensions.Canvas.Canvas2D.TextBaseline.Middle);
                await canvas.CanvasContext.SetTextAlignAsync(Blazor.Extensions.Canvas.Canvas2D.TextAlign.Center);
                await canvas.CanvasContext.SetFillStyleAsync(AddAnchorTextColor);
                await canvas.CanvasContext.FillTextAsync($"+", point.X, point.Y);
            }
        }

        private bool IsOverPointAnchor(double x, double y, Point point, double anchorSize, ManagedCanvas canvas)
        {
            // An inclusive square hit test: with anchorSize 40 and a point at (100,100), x and y
            // must each lie within 80..120.
            double halfSize = anchorSize / 2;
            return x >= point.X - halfSize && x <= point.X + halfSize && y >= point.Y - halfSize && y <= point.Y + halfSize;
        }

        public async Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (alreadyCatched) return false;

            // The first vertex in list order whose anchor contains the press wins.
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
            return false;
        }

        public async Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            // The vertex Point is moved in place, which the ObservedList does not observe, so
            // HasBeenEdited is set by hand below for Draw to rebuild the path.
            if (_selectedPoint != null)
            {
                _focusedPoint = _selectedPoint;
                _focusedEdge = null;
                _selectedPoint.X = x;
                _selectedPoint.Y = y;
                if (OnUpdate != null)
                {
                    await OnUpdate(this);
                }
                _vertices.HasBeenEdited = true;
                AsBeenUpdated();
                return true;
            }

            _focusedPoint = null;
            bool hasChanged = false;

            // Hover uses the AddAnchorSize square; the loop has no break, so the last matching
            // vertex in list order is kept.
            foreach (Point point in Vertices)
            {
                if (IsOverPointAnchor(x, y, point, AddAnchorSize, canvas))
                {
                    _focusedPoint = point;
                    _focusedEdge = null;
                    AsBeenUpdated();
                    hasChanged = true;
                }
            }

            // CheckEdgeFocus is the left operand, so it runs on every hover move even when a
            // vertex matched, and it can set _focusedEdge again after the loop cleared it.
            return CheckEdgeFocus(x,y,canvas) || hasChanged;
        }

        private bool CheckEdgeFocus(double x, double y, ManagedCanvas canvas)
        {
            foreach (var edge in Edges)
            {
                // The first edge in Edges order whose DistanceFrom the cursor is at most
                // AddAnchorSize becomes focused.
                if (edge.DistanceFrom(x, y) <= this.AddAnchorSize)
                {
                    _focusedEdge = edge;
                    AsBeenUpdated();
                    return true;
                }
            }

            // Requests a redraw only when an add anchor was showing and now goes away.
            if (_focusedEdge != null) AsBeenUpdated();
            _focusedEdge = null;
            return false;
        }

        public async Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            bool ret = false;
            // Returns true only when a drag ends.
            if (_selectedPoint != null)
            {
                ret = true;
            }
            _selectedPoint = null;
            return ret;
        }

        public async Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched)
        {
            bool ret = false;
            // Reports whether any drag or highlight state was cleared; it does not request a
            // redraw itself.
            if (_selectedPoint != null || _focusedEdge != null || _focusedPoint != null)
            {
                ret = true;
            }
            _selectedPoint = null;
            _focusedPoint = null;
            _focusedEdge = null;
            return ret;
        }

        public async Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (_focusedEdge != null)
            {
                Point center = _focusedEdge.Center;
                // The click must land on the add anchor square at the edge midpoint; being near
                // the edge is not enough.
                if (IsOverPointAnchor(x, y, center, AddAnchorSize, canvas))
                {
                    // Inserts the midpoint at the index of the edge's End vertex: with vertices A,
                    // B, C and End at B, the list becomes A, M, B, C.
                    Vertices.Insert(Vertices.IndexOf(_focusedEdge.End), center);
                    UpdateEdges();
                    _focusedEdge = null;
                    if (this.TopLevelOnEdit)
                    {
                        await canvas.AddOrUpdateCanvasElement(this);
                    }
                    if (OnUpdate != null)
                    {
                        await OnUpdate(this);
                    }
                    return true;
                }
            }

            return false;
        }

        public async Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
        {
            if (Vertices.Count <= 3) return false; // Keep at least three points
            // With four vertices one can be removed, leaving three; at three the guard above stops
            // any removal.
            foreach (Point point in Vertices)
            {
                if (IsOverPointAnchor(x, y, point, AnchorSize, canvas))
                {
                    // The method returns right after Remove, so the loop does not go on
                    // enumerating the changed list.
                    Vertices.Remove(point);
                    UpdateEdges();
                    if (this.TopLevelOnEdit)
                    {
                        await canvas.AddOrUpdateCanvasElement(this);
                    }
                    if (OnUpdate != null)
                    {
                        await OnUpdate(this);
                    }
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
