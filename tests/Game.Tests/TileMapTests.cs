/*
 * Pins down TileMap's hex grid rules and TilePaths' queries: neighbour order and row offsets,
 * bounds checks, clamping of world positions, paths between adjacent tiles and the ordering of
 * Point.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class TileMapTests
{
    [Fact]
    public void InteriorTilesHaveSixNeighboursShiftedByRow()
    {
        var map = new TileMap(4, 4);

        // On row 1, the rows above and below touch x 1 and 2; on row 2 they touch x 0 and 1. Equal
        // also fixes the order of the list.
        Assert.Equal(new List<Point> { new Point(1, 0), new Point(0, 1), new Point(1, 2), new Point(2, 2), new Point(2, 1), new Point(2, 0) },
            map.Neighbours(new Point(1, 1)));
        Assert.Equal(new List<Point> { new Point(0, 1), new Point(0, 2), new Point(0, 3), new Point(1, 3), new Point(2, 2), new Point(1, 1) },
            map.Neighbours(new Point(1, 2)));
        Assert.True(map.IsNeighbour(new Point(1, 2), new Point(1, 1)));
        // (2,1) is not adjacent because row 2's neighbours above lie at x 0 and 1.
        Assert.False(map.IsNeighbour(new Point(1, 2), new Point(2, 1)));
    }

    [Fact]
    public void NeighboursStayInsideTheMap()
    {
        var map = new TileMap(4, 4);

        // At the corner only the two in-map neighbours remain.
        Assert.Equal(new List<Point> { new Point(0, 1), new Point(1, 0) }, map.Neighbours(new Point(0, 0)));
        Assert.False(map.IsNeighbourValid(new Point(3, 3), 4));
    }

    [Fact]
    public void PointsOutsideTheMapAreInvalid()
    {
        var map = new TileMap(4, 3);

        Assert.True(map.IsPointValid(new Point(3, 2)));
        Assert.False(map.IsPointValid(new Point(4, 0)));
        Assert.False(map.IsPointValid(new Point(0, -1)));
        // Row 3 is outside a map of height 3, and indexing it throws.
        Assert.Throws<IndexOutOfRangeException>(() => map[new Point(0, 3)]);
    }

    [Fact]
    public void WorldToTileClampsToTheMap()
    {
        var map = new TileMap(4, 3);

        // Far-off coordinates clamp to the corner tiles (0,0) and (3,2) of a 4 by 3 map.
        Assert.Equal(new Point(0, 0), map.WorldToTile(new Point(-500, -500)));
        Assert.Equal(new Point(3, 2), map.WorldToTile(new Point(5000, 5000)));
    }

    [Fact]
    public void TilePathsJoinNeighboursAndATileToItself()
    {
        var map = new TileMap(4, 4);
        var paths = new TilePaths(map, new byte[] { 1 });
        Point a = new Point(1, 1), b = new Point(2, 1), c = new Point(3, 1);

        // Adjacent tiles are 1 apart, a path lists both ends, and a tile has a path to itself.
        Assert.Equal(1, paths.Distance(a, b));
        Assert.True(paths.HasPath(a, b));
        Assert.Equal(new List<Point> { a, b }, paths.GetPath(a, b));
        Assert.True(paths.HasPath(a, a));
        Assert.Equal(new List<Point> { a, b, c }, paths.GetPath(a, c));
    }

    [Fact]
    public void PointsOrderByXThenYAsCompareToDoes()
    {
        Point a = new Point(2, 0), b = new Point(1, 5);

        // x is compared first: (2,0) is greater than (1,5) despite its lower y, and y only breaks
        // ties.
        Assert.True(a.CompareTo(b) > 0);
        Assert.True(a > b);
        Assert.False(a < b);
        Assert.True(b < a);
        Assert.False(b > a);
        Assert.True(new Point(1, 0) < new Point(1, 1));
    }
}
