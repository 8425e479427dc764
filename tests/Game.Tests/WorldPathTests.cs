/*
 * Tests PathFinder.GetPath on a tiny hand-built hex map and on a custom ITileMap whose tiles have
 * no links. The cost table passed to GetPath picks the route: with land costs the path goes round
 * the water tile, and with water costs it crosses it. An unreachable goal gives null, and a start
 * off the map throws IndexOutOfRangeException. Parallel test runs are switched off for the whole
 * test assembly.
 */
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldPathTests
{
    // 3 x 3 hex map: row 0 grass, row 1 grass-water-grass, row 2 water.
    static TileMap Map()
    {
        var map = new TileMap(3, 3);
        foreach (Point p in map.TileLocations)
        {
            map[p] = (byte)(p.Y == 2 || p == new Point(1, 1) ? TerrainType.Water : TerrainType.Grass);
        }
        return map;
    }

    // The world's tables (World.cs): index = TerrainType.
    static readonly byte[] LandCosts = { 6, 2, 3, 3, 4, 3, 3, 255 };
    /// <summary>
    /// The two tables swap which terrain is cheap: entry 0 costs 6 on land and 2 on water, and
    /// entries 1 to 6 the other way round.
    /// </summary>
    static readonly byte[] WaterCosts = { 2, 6, 6, 6, 6, 6, 6, 255 };

    [Fact]
    public void LandPathGoesAroundTheWater()
    {
        WorldPath path = new PathFinder(Map()).GetPath(new Point(0, 1), new Point(2, 1), LandCosts);

        // The expected route takes three steps through row 0 rather than two through the water
        // tile at (1,1), so under land costs the water step must cost more than the detour.
        Assert.Equal(new List<Point> { new Point(0, 1), new Point(1, 0), new Point(2, 0), new Point(2, 1) }, path.Path);
    }

    [Fact]
    public void WaterPathCrossesTheWater()
    {
        WorldPath path = new PathFinder(Map()).GetPath(new Point(0, 1), new Point(2, 1), WaterCosts);

        // With water costs the two-step line through (1,1) is the cheaper route.
        Assert.Equal(new List<Point> { new Point(0, 1), new Point(1, 1), new Point(2, 1) }, path.Path);
    }

    [Fact]
    public void UnreachableGoalHasNoPath()
    {
        // IslandMap gives every tile an empty neighbour list, so the search runs out of tiles and
        // GetPath returns null rather than a path.
        Assert.Null(new PathFinder(new IslandMap()).GetPath(new Point(0, 0), new Point(1, 0), LandCosts));
    }

    [Fact]
    public void StartOutsideTheMapThrows()
    {
        // (0,5) lies beyond the map's three rows, and GetPath lets the index error escape instead
        // of returning null.
        Assert.Throws<System.IndexOutOfRangeException>(() => new PathFinder(Map()).GetPath(new Point(0, 5), new Point(1, 0), LandCosts));
    }

    // Two tiles that are not connected (a hex TileMap is always connected).
    class IslandMap : ITileMap
    {
        public int Width { get { return 2; } }
        public int Height { get { return 1; } }
        public IEnumerable<Point> TileLocations { get { return new[] { new Point(0, 0), new Point(1, 0) }; } }
        /// <summary>
        /// An empty neighbour list leaves the start tile with nowhere to go.
        /// </summary>
        public List<Point> Neighbours(Point p) { return new List<Point>(); }
        public byte GetCost(byte[] costs, Point fromPoint, Point toPoint) { return 1; }
    }
}
