/*
 * A plain Polygon with no behaviour of its own, tagged only through IBackgroundCanvasElement.
 */
namespace Blazor.ManagedGraphics.Models.CanvasElements.Polygons
{
    public class BackgroundPolygon : Polygon, IBackgroundCanvasElement
    {
        #region Constructor

        public BackgroundPolygon() : base()
        {
        }

        #endregion
    }
}
