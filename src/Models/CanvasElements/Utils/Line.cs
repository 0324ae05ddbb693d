/*
 * Keeps a segment between two Points and recomputes its center and length whenever either endpoint
 * raises OnUpdate. DistanceFrom uses the stored length to measure how far a point lies from the
 * segment.
 */
using System;
using System.Threading;

namespace Blazor.ManagedGraphics.Models.CanvasElements.Utils
{
    public class Line
    {
        public Line(Point start, Point end)
        {
            Start = start;
            End = end;

            Start.OnUpdate += UpdateCalculatedValues;
            End.OnUpdate += UpdateCalculatedValues;
            
            UpdateCalculatedValues();
        }

        SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Runs once from the constructor and again on each endpoint change; the semaphore allows
        /// only one recomputation at a time.
        /// </summary>
        private async void UpdateCalculatedValues()
        {
            await _semaphore.WaitAsync();
            Center = new Point((Start.X + End.X) / 2, (Start.Y + End.Y) / 2);
            _distanceDenominator = Math.Sqrt(Math.Pow(End.X - Start.X, 2) + Math.Pow(End.Y - Start.Y, 2));
            _semaphore.Release(1);
        }

        private Point _start;
        public Point Start {
            get { return _start; }
            set { _start = value; }
        }
        private Point _end;
        public Point End {
            get { return _end; }
            set { _end = value; }
        }
        public Point Center { get; set; }

        private double _distanceDenominator;

        /// <summary>
        /// For the segment (0,0) to (3,4), whose length is 5, the point (0,5) projects at 20, which
        /// is inside 0 to 25, and its distance is |3*(0-5) - 0*4| / 5 = 3. The point (6,8) projects
        /// at 50 and gets MaxValue.
        /// </summary>
        public double DistanceFrom(double x, double y)
        {
            // A point beyond Start or beyond End along the segment is out of its reach, on any side.
            var along = (x - Start.X) * (End.X - Start.X) + (y - Start.Y) * (End.Y - Start.Y);
            if (along < 0 || along > _distanceDenominator * _distanceDenominator)
                return double.MaxValue; //out of box

            //Distance du point à la droite

            return Math.Abs((End.X-Start.X)*(Start.Y -y) - (Start.X - x)*(End.Y-Start.Y)) / _distanceDenominator;
        }
    }
}
