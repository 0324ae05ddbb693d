using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blazor.ManagedGraphics.Helpers;

/// <summary>
/// The point inside a polygon farthest from its edges (pole of inaccessibility), where the name of
/// even a concave shape stands inside it.
/// </summary>
public class PolyLabel
{
    public Point Centroid { get; }

    private PolyLabel(double x, double y)
    {
        Centroid = new Point(x, y);
    }

    /// <summary>
    /// Square cells covering the bounding box are split, best potential first, until no cell can
    /// beat the best point by more than precision. No vertices give (0, 0); a flat polygon gives
    /// its bounding box corner.
    /// </summary>
    public static PolyLabel GetPolyLabel(IList<Point> vertices, double precision)
    {
        if (vertices.Count == 0) return new PolyLabel(0, 0);

        double minX = vertices.Min(p => p.X), minY = vertices.Min(p => p.Y);
        double width = vertices.Max(p => p.X) - minX, height = vertices.Max(p => p.Y) - minY;
        double cellSize = Math.Min(width, height);
        if (cellSize == 0) return new PolyLabel(minX, minY);

        // Ordered by the largest distance a point of the cell could reach, greatest first.
        var cells = new PriorityQueue<Cell, double>();
        void Enqueue(Cell cell) => cells.Enqueue(cell, -cell.Max);
        double half = cellSize / 2;
        for (double x = minX; x < minX + width; x += cellSize)
        {
            for (double y = minY; y < minY + height; y += cellSize)
            {
                Enqueue(new Cell(x + half, y + half, half, vertices));
            }
        }

        Cell best = CentroidCell(vertices);
        var boxCenter = new Cell(minX + width / 2, minY + height / 2, 0, vertices);
        if (boxCenter.Distance > best.Distance) best = boxCenter;

        while (cells.TryDequeue(out var cell, out _))
        {
            if (cell.Distance > best.Distance) best = cell;
            if (cell.Max - best.Distance <= precision) break;

            half = cell.Half / 2;
            Enqueue(new Cell(cell.X - half, cell.Y - half, half, vertices));
            Enqueue(new Cell(cell.X + half, cell.Y - half, half, vertices));
            Enqueue(new Cell(cell.X - half, cell.Y + half, half, vertices));
            Enqueue(new Cell(cell.X + half, cell.Y + half, half, vertices));
        }

        return new PolyLabel(best.X, best.Y);
    }

    /// <summary>
    /// The area centroid, a good first guess; a polygon without area falls back to its first vertex.
    /// </summary>
    private static Cell CentroidCell(IList<Point> vertices)
    {
        double area = 0, x = 0, y = 0;
        for (int i = 0, j = vertices.Count - 1; i < vertices.Count; j = i++)
        {
            Point a = vertices[i], b = vertices[j];
            double f = a.X * b.Y - b.X * a.Y;
            x += (a.X + b.X) * f;
            y += (a.Y + b.Y) * f;
            area += f * 3;
        }
        if (area == 0) return new Cell(vertices[0].X, vertices[0].Y, 0, vertices);
        return new Cell(x / area, y / area, 0, vertices);
    }

    private readonly struct Cell
    {
        public double X { get; }
        public double Y { get; }
        public double Half { get; }
        /// <summary>
        /// Distance from the centre to the outline, negative outside the polygon.
        /// </summary>
        public double Distance { get; }
        public double Max => Distance + Half * Math.Sqrt(2);

        public Cell(double x, double y, double half, IList<Point> vertices)
        {
            X = x;
            Y = y;
            Half = half;
            Distance = SignedDistance(x, y, vertices);
        }
    }

    private static double SignedDistance(double x, double y, IList<Point> vertices)
    {
        bool inside = false;
        double minDistSq = double.PositiveInfinity;
        for (int i = 0, j = vertices.Count - 1; i < vertices.Count; j = i++)
        {
            Point a = vertices[i], b = vertices[j];
            if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
            {
                inside = !inside;
            }
            minDistSq = Math.Min(minDistSq, SegmentDistanceSquared(x, y, a, b));
        }
        return (inside ? 1 : -1) * Math.Sqrt(minDistSq);
    }

    private static double SegmentDistanceSquared(double x, double y, Point a, Point b)
    {
        double px = a.X, py = a.Y, dx = b.X - px, dy = b.Y - py;
        if (dx != 0 || dy != 0)
        {
            double t = Math.Clamp(((x - px) * dx + (y - py) * dy) / (dx * dx + dy * dy), 0, 1);
            px += dx * t;
            py += dy * t;
        }
        return (x - px) * (x - px) + (y - py) * (y - py);
    }
}
