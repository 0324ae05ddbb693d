/*
 * A filled polygon element with a centered text label, drawn on a ManagedCanvas. Its vertices are
 * kept in an ObservedList whose structural changes call AsBeenUpdated to set NeedToRedraw and also
 * set HasBeenEdited. Draw rebuilds the Path2D from an SVG path string and recomputes the label
 * position only when HasBeenEdited is set or no path exists yet. It then fills the path, draws
 * Name and clears NeedToRedraw. IsInside gives the hit test that subclasses use for mouse
 * handling.
 */
using Blazor.Extensions.Canvas.Canvas2D;
using Blazor.ManagedGraphics.Helpers;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Polygons
{
    public class Polygon : ICanvasElement
    {
        #region Field

        /// <summary>
        /// A canvas Path2D built from the vertices and reused across draws until they change.
        /// </summary>
        private Path2D _path2D;
        /// <summary>
        /// Computed along with the path; its Centroid anchors the Name text.
        /// </summary>
        private PolyLabel _polyLabel;

        /// <summary>
        /// The backing list for Vertices. Moving a Point inside it raises no update, so code that
        /// does so sets HasBeenEdited itself.
        /// </summary>
        public ObservedList<Point> _vertices;

        #endregion

        #region Properties

        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public bool NeedToRedraw { get; internal set; }
        public object Metadata { get; set; }

        public virtual IList<Point> Vertices
        {
            get => _vertices;
            set
            {
                // An ObservedList is adopted as it is, with AsBeenUpdated added to its
                // subscribers. Any other list is wrapped, and the wrapper keeps a reference to it
                // rather than a copy.
                if (value is ObservedList<Point> observedList)
                {
                    this._vertices = observedList;
                    this._vertices.OnUpdate += AsBeenUpdated;
                }
                else
                {
                    this._vertices = new ObservedList<Point>(value, AsBeenUpdated);
                }
            }
        }

        public virtual string Color { get; set; } = "#FF0000FF";
        public virtual string TextColor { get; set; } = "#000000";
        public virtual double TextSize { get; set; } = 40;
        public virtual double TextInterline { get; set; } = 10;

        #endregion

        #region Constructor

        public Polygon()
        {
            _vertices = new ObservedList<Point>(new List<Point>(), AsBeenUpdated);
        }

        public Polygon(ManagedCanvas canvas)
        {
            _vertices = new ObservedList<Point>(GetCenteredSquareVertices(canvas), AsBeenUpdated);
        }

        #endregion

        #region Implementation

        public void AsBeenUpdated()
        {
            NeedToRedraw = true;
        }

        public virtual async Task Draw(ManagedCanvas canvas)
        {
            if (canvas.CanvasContext == null) return;

            if (_vertices.HasBeenEdited || _path2D == null)
            {
                string svgPath = GetSvgPath(_vertices);

                if (_path2D != null)
                {
                    // The previous Path2D is disposed before it is replaced.
                    await _path2D.DisposeAsync();
                }

                _path2D = new Path2D(canvas.JsRuntime);
                await _path2D.Initialize(svgPath);
                _polyLabel = PolyLabel.GetPolyLabel(Vertices, 1);
                _vertices.HasBeenEdited = false;
            }

            await canvas.CanvasContext.SetFillStyleAsync(Color);
            await canvas.CanvasContext.FillAsync(_path2D);

            if (Name != null)
            {
                await DrawTextHelper.DrawMultilineText(canvas.CanvasContext, _polyLabel.Centroid.X, _polyLabel.Centroid.Y, Name, TextSize, TextInterline, TextColor, "sans-serif", TextBaseline.Middle);
            }

            NeedToRedraw = false;
        }

        private string GetSvgPath(ObservedList<Point> vertices)
        {
            // Returns null when there are no vertices.
            if (!vertices.Any()) return null;

            Point p0 = vertices.First();

            // Example: (0,0), (10,0), (10,5) give "M 0,0 L 10,0 L 10,5 Z ". Invariant culture
            // keeps dot decimals.
            string path = $"M {p0.X.ToString(CultureInfo.InvariantCulture)},{p0.Y.ToString(CultureInfo.InvariantCulture)} ";

            for (int i = 1; i < vertices.Count; i++)
            {
                Point p = vertices[i];
                path += $"L {p.X.ToString(CultureInfo.InvariantCulture)},{p.Y.ToString(CultureInfo.InvariantCulture)} ";
            }

            path += $"Z ";
            return path;
        }

        public virtual bool IsInside(double x, double y, ManagedCanvas canvas)
        {
            bool result = false;
            // Even-odd ray casting: for each edge from vertex j to vertex i, result flips when the
            // edge straddles y and crosses the horizontal line to the right of x, so an odd number
            // of crossings means inside. The division runs only after the straddle test passes, so
            // the two Y values differ there.
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                if (((Vertices[i].Y > y) != (Vertices[j].Y > y)) &&
                    (x < (Vertices[j].X - Vertices[i].X) * (y - Vertices[i].Y) / (Vertices[j].Y - Vertices[i].Y) + Vertices[i].X))
                {
                    result = !result;
                }
            }
            return result;
        }

        public static List<Point> GetCenteredSquareVertices(ManagedCanvas canvas)
        {
            List<Point> points = new List<Point>();
            // On an 800x600 canvas, x1 is 200, y1 is 150 and the first corner is (300,225) by
            // integer division (800/8*3). The square then runs top-left, top-right, bottom-right,
            // bottom-left from (300,225) to (500,375).
            long x1 = canvas.CurrentInternalWidth / 4;
            long y1 = canvas.CurrentInternalHeight / 4;
            long initialX = canvas.CurrentInternalWidth / 8 * 3;
            long initialY = canvas.CurrentInternalHeight / 8 * 3;
            points.Add(new Point(initialX, initialY));
            points.Add(new Point(initialX + x1, initialY));
            points.Add(new Point(initialX + x1, initialY + y1));
            points.Add(new Point(initialX, initialY + y1));
            return points;
        }

        #endregion
    }
}
