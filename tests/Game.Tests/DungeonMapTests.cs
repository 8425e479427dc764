/*
 * Tests Map.Generate and Map.GenerateBossFloor on 14 by 12 floors made from fixed seeds. Layout
 * turns a map into one string, so comparing two strings checks whether two maps are the same.
 * ReachedWithout walks open sides outward from the entrance to test reachability, with one side
 * optionally kept shut. The tests check that a seed always gives the same map, the rules for
 * special cells and locked doors over 30 seeds, keys near the exit, how sparseness and loopiness
 * shape the maze, how walls are listed, the boss floor, and settings that must throw
 * GenerationException.
 */
using System.Collections.Generic;
using System.Linq;
using DungeonGenerator;
using Xunit;

public class DungeonMapTests
{
    /// <summary>
    /// The defaults give two or three rooms of 2 to 4 cells. The maze tests set both room counts to
    /// 0, so only the corridor settings shape the map.
    /// </summary>
    static DungeonGenerationSettings Settings(int sparseness = 2, float loopiness = 0.2f, int minRooms = 2, int maxRooms = 3)
    {
        return new DungeonGenerationSettings
        {
            twistiness = 0.4f, sparseness = sparseness, loopiness = loopiness, archwayPercent = 30, hallwayDoorPercent = 15,
            rooms = new DungeonRoomGeneration { minRooms = minRooms, maxRooms = maxRooms, minSize = 2, maxSize = 4, squareness = 0.5f },
        };
    }

    /// <summary>
    /// There are four treasures in all: two plain ones of quality 0, one quality 1 and one special
    /// of quality 2. That is where the expected qualities {0,0,1,2} come from, along with two traps
    /// and three monsters.
    /// </summary>
    static readonly DungeonObjectDistribution Objects = new DungeonObjectDistribution { Treasure = 2, QualityTreasure = 1, SpecialTreasure = 1, TrapCount = 2, MonsterCount = 3 };

    /// <summary>
    /// When forceStart is set, the entrance is not a door and sits at start. A top floor gets a
    /// single exit, which the rules test sees as an artifact in place of an exit. The trigger base
    /// of 100 is why the first locked door is expected to have trigger 101.
    /// </summary>
    static Map Floor(int seed, DungeonGenerationSettings settings = null, bool top = false, bool forceStart = false, Point start = default(Point))
    {
        var floor = new DungeonFloorSettings { entranceIsDoor = !forceStart, singleExit = top, baseTriggerId = 100 };
        return Map.Generate(14, 12, seed, settings ?? Settings(), floor, Objects, forceStart, start);
    }

    static string Layout(Map map)
    {
        // Cells are read in row order: index i is cell (i % Width, i / Width). On a 14 wide map, i
        // = 15 is cell (1, 1).
        var cells = Enumerable.Range(0, map.Width * map.Height).Select(i => map[new Point(i % map.Width, i / map.Width)]);
        // Special cells and locked doors are joined on as well, so two maps only match if these
        // match too.
        return string.Join(",", cells.Select(c => c.Walls + "/" + c.Doors)) + string.Join(";", map.SpecialCells.Select(sc => sc.Type + "" + sc.Location + sc.Quality))
            + string.Join(";", map.LockedDoors.Select(l => l.P0 + "" + l.P1 + l.Key + l.Trigger));
    }

    static int DeadEnds(Map map)
    {
        // Only reachable cells are counted, so walled-off cells that happen to be dead ends are
        // ignored.
        return map.ReachableLocations.Count(p => map[p].IsDeadEnd);
    }

    // Cells reached from the entrance when the side between p0 and p1 stays shut
    static HashSet<string> ReachedWithout(Map map, Point p0, Point p1)
    {
        // This is a breadth-first walk from the first special cell, which the rules test shows is
        // the entrance. The list acts as the queue, with i as its read position, so cells added
        // during the loop are visited too.
        var queue = new List<Point> { map.SpecialCells[0].Location };
        // Cells are kept as their ToString text, so the results can be compared with other cells'
        // strings.
        var seen = new HashSet<string> { queue[0].ToString() };
        for (int i = 0; i < queue.Count; i++)
        {
            foreach (Point n in map.Neighbours(queue[i]))
            {
                Direction d = Map.GetDirection(queue[i], n);
                // The shut side is blocked in both directions. Giving the same point for p0 and p1
                // shuts nothing, because a cell is never its own neighbour.
                bool shut = (queue[i] == p0 && n == p1) || (queue[i] == p1 && n == p0);
                // A side can be crossed if it has no wall or it has a door. seen.Add returns false
                // for a cell already queued, which stops cells from being visited twice.
                if (!shut && (!map[queue[i]].HasWall(d) || map[queue[i]].HasDoor(d)) && seen.Add(n.ToString()))
                {
                    queue.Add(n);
                }
            }
        }
        return seen;
    }

    [Fact]
    public void TheSameSeedGivesTheSameMap()
    {
        Assert.Equal(Layout(Floor(7)), Layout(Floor(7)));
        // A different seed must change at least one cell, special cell or door, so the seed
        // actually reaches the generator.
        Assert.NotEqual(Layout(Floor(7)), Layout(Floor(8)));
    }

    [Fact]
    public void SpecialCellsFollowTheRulesOnEverySeed()
    {
        int locked = 0;
        // Odd seeds build top floors, so both kinds of floor are checked over 15 seeds each.
        for (int seed = 0; seed < 30; seed++)
        {
            bool top = seed % 2 == 1;
            Map map = Floor(seed, top: top);
            var reachable = ReachedWithout(map, new Point(-1, -1), new Point(-1, -1));
            List<SpecialCell> cells = map.SpecialCells;

            Assert.Equal(SpecialCellType.Entrance, cells[0].Type);
            // The entrance faces out of the map, only toward North or East, and its side is
            // missing from the floor-0 wall list, so it is an opening.
            Assert.False(map.InBounds(map.MoveTo(cells[0].Location, cells[0].Orientation)));
            Assert.True(cells[0].Orientation == Direction.North || cells[0].Orientation == Direction.East);
            Assert.DoesNotContain(map.GetWalls(0), w => w.Location == cells[0].Location && w.Orientation == cells[0].Orientation);
            Assert.All(cells, sc => Assert.Contains(sc.Location.ToString(), reachable));
            Assert.Equal(top ? 0 : 1, cells.Count(sc => sc.Type == SpecialCellType.Exit));
            Assert.Equal(top ? 1 : 0, cells.Count(sc => sc.Type == SpecialCellType.Artifact));
            Assert.Equal(new[] { 0, 0, 1, 2 }, cells.Where(sc => sc.Type == SpecialCellType.Treasure).Select(sc => sc.Quality).OrderBy(q => q));
            Assert.Equal(2, cells.Count(sc => sc.Type == SpecialCellType.Trap));
            Assert.Equal(3, cells.Count(sc => sc.Type == SpecialCellType.Monster));
            // Archways are left out because they may share a cell with an object. Every other
            // special cell must be in its own cell.
            var objects = cells.Where(sc => sc.Type != SpecialCellType.Archway).Select(sc => sc.Location.ToString()).ToList();
            Assert.Equal(objects.Count, objects.Distinct().Count());

            foreach (LockedDoor door in map.LockedDoors)
            {
                locked++;
                // With this door shut, its key must still be reachable. The second special cell
                // must not be, so it lies behind the door.
                var side = ReachedWithout(map, door.P0, door.P1);
                Assert.Contains(door.Key.ToString(), side);
                Assert.DoesNotContain(cells[1].Location.ToString(), side);
                Assert.True(map[door.P0].HasDoor(Map.GetDirection(door.P0, door.P1)));
                Assert.Equal(101, door.Trigger);
                // A wall switch must sit on a real wall of the key's cell, not on a door.
                Assert.True(!door.WallSwitch || (map[door.Key].HasWall(door.WallOrientation) && !map[door.Key].HasDoor(door.WallOrientation)));
            }
        }
        // This makes sure the 30 seeds produced at least one locked door, so the door checks above
        // actually ran.
        Assert.True(locked > 0);
    }

    [Fact]
    public void AnUpperFloorStartsAtTheExitBelowAndKeysGoNearItsExit()
    {
        Map below = Floor(3);
        Point exit = below.SpecialCells.First(sc => sc.Type == SpecialCellType.Exit).Location;
        // The upper floor is forced to start at the lower floor's exit cell. A forced start also
        // makes its entrance something other than a door.
        Map above = Floor(3, forceStart: true, start: exit);
        Assert.Equal(exit, above.SpecialCells[0].Location);

        var keys = new List<Point>();
        // Each chosen key goes into the excluded list for the next call. The loop ends when the
        // call gives a point outside the map.
        for (Point key = below.ChooseKeyLocation(1, int.MaxValue, null, keys); below.InBounds(key); key = below.ChooseKeyLocation(1, int.MaxValue, null, keys))
        {
            Assert.DoesNotContain(below.SpecialCells, sc => sc.Location == key && sc.Type != SpecialCellType.Archway);
            keys.Add(key);
        }
        // The first choice must be next to the exit, and more than ten distinct cells must have
        // been offered before none are left.
        Assert.True(below.IsPointReachable(keys[0]) && keys.Count > 10);
        Assert.Contains(below.Neighbours(keys[0]), n => n == exit);
    }

    [Fact]
    public void SparsenessFillsDeadEndsAndLoopinessJoinsThem()
    {
        Map full = Floor(5, Settings(sparseness: 0, loopiness: 0, minRooms: 0, maxRooms: 0));
        Map sparse = Floor(5, Settings(sparseness: 4, loopiness: 0, minRooms: 0, maxRooms: 0));
        Map loops = Floor(5, Settings(sparseness: 0, loopiness: 1, minRooms: 0, maxRooms: 0));

        // With no sparseness and no rooms, all 14 × 12 = 168 cells stay reachable. A sparseness of
        // 4 must remove some of them.
        Assert.Equal(14 * 12, full.ReachableLocations.Count());
        Assert.True(sparse.ReachableLocations.Count() < full.ReachableLocations.Count());
        Assert.True(DeadEnds(full) > 0);
        // Full loopiness must leave no dead end at all, even though the same seed without loops
        // has some.
        Assert.Equal(0, DeadEnds(loops));
    }

    [Fact]
    public void WallsAreListedOnceAsNorthOrWestSides()
    {
        Map map = Floor(11);
        List<Wall> walls = map.GetWalls(1);
        // Each wall side of a reachable cell is written in its North or West form: a South or East
        // side becomes the neighbour's opposite side. Each entry also records whether it has a
        // door.
        var sides = new HashSet<string>(map.ReachableLocations.SelectMany(p => Enumerable.Range(0, 4).Select(d => (Direction)d).Where(d => map[p].HasWall(d))
            .Select(d => (d == Direction.North || d == Direction.West ? p + "" + d : map.MoveTo(p, d) + "" + Map.GetOppositeDirection(d)) + map[p].HasDoor(d))));
        // Comparing a set with the sorted list of walls fails if any wall is listed twice or any
        // side is missing.
        Assert.Equal(sides.OrderBy(s => s), walls.Select(w => w.Location + "" + w.Orientation + w.Door).OrderBy(s => s));
        Assert.Contains(walls, w => w.Door);
        // Walls on the far row and column are stored on the out-of-map cells at Y == Height and X
        // == Width, which are the North or West sides of those cells.
        Assert.Contains(walls, w => w.Location.Y == map.Height);
        Assert.Contains(walls, w => w.Location.X == map.Width);
        Assert.All(map.GetCorners().Concat(map.GetCaps()), c => Assert.InRange(c.Corner, 0, 3));
    }

    [Fact]
    public void TheBossFloorHasAnEntrancePerTowerBehindItsOwnLockedDoor()
    {
        // Three entrances are expected, one per tower, lying in increasing X order.
        Map boss = Map.GenerateBossFloor(3, 7, SpecialCellType.Boss);

        Assert.Equal(new[] { SpecialCellType.Entrance, SpecialCellType.Entrance, SpecialCellType.Entrance }, boss.SpecialCells.Take(3).Select(sc => sc.Type));
        Assert.True(boss.SpecialCells[0].Location.X < boss.SpecialCells[1].Location.X && boss.SpecialCells[1].Location.X < boss.SpecialCells[2].Location.X);
        Assert.Single(boss.SpecialCells, sc => sc.Type == SpecialCellType.Boss);
        Assert.DoesNotContain(boss.SpecialCells, sc => sc.Type == SpecialCellType.Exit);
        // The three locked doors have triggers counting up from -100, one for each entrance.
        Assert.Equal(new[] { -100, -99, -98 }, boss.LockedDoors.Select(l => l.Trigger));
        Assert.Equal(3, boss.GetWalls(6).Count(w => w.Door));
        Assert.All(boss.LockedDoors, l => Assert.Contains(boss.SpecialCells, sc => sc.Type == SpecialCellType.Entrance && (sc.Location == l.P0 || sc.Location == l.P1)));
        // 7 * 6 + 3 = 45 reachable cells are expected.
        Assert.Equal(7 * 6 + 3, boss.ReachableLocations.Count());
        // The same call with 8 in place of 3 must throw.
        Assert.Throws<GenerationException>(() => Map.GenerateBossFloor(8, 7, SpecialCellType.Boss));
    }

    [Fact]
    public void ImpossibleSettingsThrowGenerationException()
    {
        var floor = new DungeonFloorSettings { entranceIsDoor = true };
        var crowd = new DungeonObjectDistribution { MonsterCount = 50 };
        // Fifty monsters cannot fit among the 16 cells of a 4 by 4 map.
        Assert.Throws<GenerationException>(() => Map.Generate(4, 4, 1, Settings(), floor, crowd, false, new Point(0, 0)));
        var hugeRooms = Settings();
        hugeRooms.rooms.minSize = hugeRooms.rooms.maxSize = 20;
        // Rooms of size 20 cannot fit on a 10 by 10 map.
        Assert.Throws<GenerationException>(() => Map.Generate(10, 10, 1, hugeRooms, floor, new DungeonObjectDistribution(), false, new Point(0, 0)));
        // The forced start (10, 3) lies one column past the right edge of a 10 wide map.
        Assert.Throws<GenerationException>(() => Map.Generate(10, 10, 1, Settings(), floor, new DungeonObjectDistribution(), true, new Point(10, 3)));
    }
}
