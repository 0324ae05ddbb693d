/*
 * A mutable 2D coordinate that raises OnUpdate after every assignment to X or Y; Line subscribes
 * to it to refresh its derived values.
 */
using System;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Utils
{
    public class Point
    {

        public Point() { }
        /// <summary>
        /// Assigns X and then Y, each assignment firing OnUpdate, but no handler can be subscribed
        /// yet at this point.
        /// </summary>
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public event Action OnUpdate;

        private double _x;
        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                OnUpdate?.Invoke();
            }
        }
        private double _y;
        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                OnUpdate?.Invoke();
            }
        }


    }
}
