/*
 * Tests DirectionChooser against the global RNG, reseeded through RNG.CreateInstance before each
 * chooser is built. The chooser's first Direction keeps the given one at twistiness 0,
 * GetNextDirection gives a new direction on each call until it returns false, and a reseed replays
 * the same choices.
 */
using System.Collections.Generic;
using DungeonGenerator;
using Xunit;

public class DirectionChooserTests
{
    [Fact]
    public void NoTwistinessKeepsThePreviousDirection()
    {
        for (int seed = 0; seed < 20; seed++)
        {
            // The reseed comes before the constructor because the first Direction is drawn from
            // the RNG at construction.
            RNG.CreateInstance(seed);
            Assert.Equal(Direction.East, new DirectionChooser(Direction.East, 0).Direction);
        }
    }

    [Fact]
    public void FullTwistinessTriesEachDirectionOnceThenStops()
    {
        RNG.CreateInstance(3);
        var chooser = new DirectionChooser(Direction.North, 1);
        var tried = new HashSet<Direction> { chooser.Direction };
        // Each true result must bring an unseen direction. With the starting one, that makes four,
        // and any further call stays false.
        while (chooser.GetNextDirection())
        {
            Assert.True(tried.Add(chooser.Direction));
        }

        Assert.Equal(4, tried.Count);
        Assert.False(chooser.GetNextDirection());
    }

    [Fact]
    public void TheSameSeedGivesTheSameChoices()
    {
        var first = new List<Direction>();
        var second = new List<Direction>();
        foreach (List<Direction> run in new[] { first, second })
        {
            // Both runs reseed with 42, so their ten choices must match item by item.
            RNG.CreateInstance(42);
            for (int i = 0; i < 10; i++)
            {
                run.Add(new DirectionChooser(Direction.North, 1).Direction);
            }
        }

        Assert.Equal(first, second);
        // At twistiness 1 at least one of the ten draws must leave North, so the chooser does not
        // simply return what it was given.
        Assert.Contains(first, d => d != Direction.North);
    }
}
