/*
 * Defines the contract for items a ManagedCanvas can draw and hit-test, plus optional mouse-event
 * interfaces that an element opts into.
 */
using System.Threading.Tasks;

namespace Blazor.ManagedGraphics.Models.CanvasElements
{
    public interface ICanvasElement
    {
        string Id { get; }

        /// <summary>
        /// Set by AsBeenUpdated; the image elements clear it at the end of a completed Draw.
        /// </summary>
        bool NeedToRedraw { get; }
        void AsBeenUpdated();
        /// <summary>
        /// Draw receives the canvas to reach its context and DOM helper.
        /// </summary>
        Task Draw(ManagedCanvas canvas);
        bool IsInside(double x, double y, ManagedCanvas canvas);
    }
    /// <summary>
    /// Event handlers get alreadyCatched when an earlier element consumed the event, and return
    /// whether they consumed it themselves.
    /// </summary>
    public interface IMouseMoveCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseDownUpCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
        Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }

    public interface IMouseOutCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched);
    }

    /// <summary>
    /// Marks an element that the canvas draws once into its cached background snapshot.
    /// </summary>
    public interface IBackgroundCanvasElement : ICanvasElement
    {
    }

    public interface IClickableCanvasElement : ICanvasElement
    {
        Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
        Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched);
    }
}
