/*
 * Unit tests of helper code that needs no rendering: PolyLabel, the container ratio, parameter
 * change checks, ObservedList, Line and Point.
 */
using Blazor.ManagedGraphics.Extents;
using Blazor.ManagedGraphics.Helpers;
using Blazor.ManagedGraphics.Models.CanvasElements.Polygons;
using Blazor.ManagedGraphics.Models.CanvasElements.Utils;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace Blazor.ManagedGraphics.Tests;

public class HelperTests
{
    private static List<Point> Points(params double[] xy) => xy.Chunk(2).Select(p => new Point(p[0], p[1])).ToList();

    [Fact]
    public void PolyLabel_gives_the_centre_of_a_rectangle()
    {
        // Width 100 and height 50 give cells of 50 centred at (25, 25) and (75, 25), each at
        // distance 25. The centroid (50, 25) is also 25 from the outline, and since no cell ever
        // exceeds 25, it stays the best point exactly.
        var label = PolyLabel.GetPolyLabel(Points(0, 0, 100, 0, 100, 50, 0, 50), 1).Centroid;
        Assert.Equal((50, 25), (label.X, label.Y));
    }

    [Fact]
    public void PolyLabel_of_an_L_stands_inside_it_clear_of_its_edges()
    {
        // Arms 20 wide; the vertices' average, (40, 60), lies outside the L.
        var lShape = Points(0, 0, 20, 0, 20, 80, 100, 80, 100, 100, 0, 100);
        var label = PolyLabel.GetPolyLabel(lShape, 1).Centroid;

        // Each arm is 20 wide, so 10 is the most clearance any point can have from the outer edges
        // at x 0 and y 100 and from the inner corner (20, 80).
        Assert.True(new Polygon { Vertices = lShape }.IsInside(label.X, label.Y, null!));
        Assert.True(label.X >= 10 && 100 - label.Y >= 10);
        Assert.True(Math.Sqrt(Math.Pow(label.X - 20, 2) + Math.Pow(label.Y - 80, 2)) >= 10);
    }

    [Fact]
    public void PolyLabel_gives_a_point_for_no_vertices_and_for_a_flat_polygon()
    {
        var none = PolyLabel.GetPolyLabel(new List<Point>(), 1).Centroid;
        Assert.Equal((0, 0), (none.X, none.Y));
        // Both points lie on y 5, so the height is 0, the cell size is 0, and the bounding box's
        // minimum corner (10, 5) comes back.
        var flat = PolyLabel.GetPolyLabel(Points(10, 5, 30, 5), 1).Centroid;
        Assert.Equal((10, 5), (flat.X, flat.Y));
    }

    [Fact]
    public void CalculateRation_fits_width_height_or_the_tighter_of_both()
    {
        // With these numbers one mode gives 150 / 300 = 0.5 and the other 150 / 600 = 0.25.
        // Without a mode the smaller ratio is taken, whichever way round 300 and 600 are passed.
        Assert.Equal(0.5, CalculationsHelper.CalculateRationFromContainerDimensions(150, 150, 300, 600, ScalingMode.HEIGHT));
        Assert.Equal(0.25, CalculationsHelper.CalculateRationFromContainerDimensions(150, 150, 300, 600, ScalingMode.WIDTH));
        Assert.Equal(0.25, CalculationsHelper.CalculateRationFromContainerDimensions(150, 150, 300, 600));
        Assert.Equal(0.25, CalculationsHelper.CalculateRationFromContainerDimensions(150, 150, 600, 300));
    }

    [Fact]
    public void DidParameterChange_is_true_only_for_a_present_and_different_value()
    {
        var parameters = ParameterView.FromDictionary(new Dictionary<string, object?> { ["BackgroundSrc"] = "b.png" });

        // Only a key that is present with a different value counts as changed: the same value and
        // an absent key both give false.
        Assert.True(parameters.DidParameterChange("BackgroundSrc", "a.png"));
        Assert.False(parameters.DidParameterChange("BackgroundSrc", "b.png"));
        Assert.False(parameters.DidParameterChange("Other", "a.png"));
    }

    [Fact]
    public void ObservedList_reports_each_change_but_not_reads()
    {
        var updates = 0;
        // The callback runs once per change. Tracing the list: [1,2], Add gives [1,2,3], Insert
        // gives [0,1,2,3], the setter gives [0,5,2,3], Remove gives [0,5,3], RemoveAt gives [5,3].
        // That makes five updates, and the IndexOf read adds none.
        var list = new ObservedList<int>(new List<int> { 1, 2 }, () => updates++);

        Assert.Equal(1, list.IndexOf(2));
        Assert.False(list.HasBeenEdited);
        list.Add(3);
        list.Insert(0, 0);
        list[1] = 5;
        list.Remove(2);
        list.RemoveAt(0);

        Assert.Equal(new[] { 5, 3 }, list);
        Assert.Equal(5, updates);
        Assert.True(list.HasBeenEdited);
    }

    [Fact]
    public void Line_measures_distance_and_follows_its_points()
    {
        var start = new Point(0, 0);
        var line = new Line(start, new Point(10, 0));

        // The distance is perpendicular, so it is 3 on either side. A point whose projection falls
        // beyond either end gives double.MaxValue, not its distance to the nearest endpoint, and
        // this holds for a vertical line too.
        Assert.Equal(3, line.DistanceFrom(5, 3));
        Assert.Equal(3, line.DistanceFrom(5, -3));
        Assert.Equal(double.MaxValue, line.DistanceFrom(20, 1));
        Assert.Equal(double.MaxValue, line.DistanceFrom(-20, 1));
        Assert.Equal(double.MaxValue, new Line(new Point(0, 0), new Point(0, 10)).DistanceFrom(1, 20));

        // The line keeps the same Point objects, so moving the start to x 4 moves its centre to (4
        // + 10) / 2 = 7.
        start.X = 4;
        Assert.Equal((7, 0), (line.Center.X, line.Center.Y));
    }

    [Fact]
    public void Point_raises_OnUpdate_on_each_coordinate_set()
    {
        var point = new Point(1, 2);
        var updates = 0;
        point.OnUpdate += () => updates++;

        // Each coordinate set raises OnUpdate once, so two sets give two updates.
        point.X = 3;
        point.Y = 4;

        Assert.Equal(2, updates);
    }
}
