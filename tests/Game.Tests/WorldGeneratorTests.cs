/*
 * Runs the world generator end to end with fixed seeds, checking that its output can be reproduced
 * and keeps the map's rules. The Generate helper chains the steps in the order each needs the
 * last: terrain from the seed, the town placed on that terrain, then interest points found with a
 * PathFinder over the same terrain and an empty object grid. The seed test compares two runs with
 * seed 5 against one with seed 6. The theory checks the map's size, its terrain values, the clear
 * ring around the town, the count of each interest point type and that no two points share a tile.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class WorldGeneratorTests
{
    static List<WorldInterestPoint> Generate(GameWorldSize size, int seed, out TileMap terrain, out Point town)
    {
        // The seed is the only input that differs between runs, so equal seeds must give equal
        // tile arrays and equal town and point placements.
        terrain = WorldGenerator.Generate2(new WorldGeneratorSettings(size) { Seed = seed });
        town = WorldGenerator.PlaceTown(terrain);
        // The object grid starts empty and has the terrain's width and height.
        return WorldGenerator.GenerateInterestPoints(size, terrain, new PathFinder(terrain), town, new WorldObject[terrain.Width, terrain.Height]);
    }

    [Fact]
    public void SameSeedGivesTheSameWorld()
    {
        TileMap a, b, c;
        Point townA, townB, townC;
        var pointsA = Generate(GameWorldSize.Small, 5, out a, out townA);
        var pointsB = Generate(GameWorldSize.Small, 5, out b, out townB);
        Generate(GameWorldSize.Small, 6, out c, out townC);

        Assert.Equal(a.Tiles, b.Tiles);
        Assert.Equal(townA, townB);
        Assert.Equal(pointsA.Select(p => p.Location + " " + p.Type), pointsB.Select(p => p.Location + " " + p.Type));
        Assert.NotEqual(a.Tiles, c.Tiles);
    }

    [Theory]
    [InlineData(GameWorldSize.Small, 2, 32)]
    public void InterestPointsKeepTheWorldsRules(GameWorldSize size, int seed, int width)
    {
        TileMap terrain;
        Point town;
        var points = Generate(size, seed, out terrain, out town);

        Assert.Equal(width, terrain.Width);
        // For Small the map is 32 tiles wide and twice that tall, so 64 rows.
        Assert.Equal(width * 2, terrain.Height);
        Assert.All(terrain.Tiles, t => Assert.InRange(t, 0, 6));
        Assert.NotEqual((byte)TerrainType.Water, terrain[town]);
        // The town and each of its neighbours having six neighbours means the town sits at least
        // two tiles from every edge of the map.
        Assert.Equal(6, terrain.Neighbours(town).Count);
        Assert.All(terrain.Neighbours(town), n => Assert.Equal(6, terrain.Neighbours(n).Count));

        Assert.Equal(4, points.Count(p => p.Type == WorldInterestPointType.Pillar));
        Assert.Equal(4, points.Count(p => p.Type == WorldInterestPointType.Tower));
        Assert.Equal(1, points.Count(p => p.Type == WorldInterestPointType.Forge));
        foreach (var type in new[] { WorldInterestPointType.Outpost, WorldInterestPointType.Mine, WorldInterestPointType.Treasure, WorldInterestPointType.Interest })
            Assert.Contains(points, p => p.Type == type);

        // The set starts with the town and its six neighbours, so HashSet.Add returning false
        // flags both a location used twice and a point inside the town's ring.
        var taken = new HashSet<Point>(terrain.Neighbours(town)) { town };
        foreach (var p in points)
        {
            Assert.NotEqual((byte)TerrainType.Water, terrain[p.Location]);
            Assert.True(taken.Add(p.Location), "taken twice or next to the town: " + p.Location);
        }
        // an outpost's lots are the two tiles below it: on the map and free
        foreach (var p in points.Where(p => p.Type == WorldInterestPointType.Outpost))
        {
            // Only neighbours with a larger Y count as below, and there must be exactly two, so an
            // outpost cannot sit on the bottom row.
            var below = terrain.Neighbours(p.Location).Where(n => n.Y > p.Location.Y).ToList();
            Assert.Equal(2, below.Count);
            Assert.DoesNotContain(points, q => below.Contains(q.Location));
        }
    }
}
