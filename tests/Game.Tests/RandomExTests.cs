/*
 * Checks the RandomEx helpers by their results: repeated picks must cover the source and nothing
 * more. Shuffles must keep every element, a seeded shuffle must repeat, and dice totals must span
 * their whole range.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class RandomExTests
{
    static readonly string[] Names = { "a", "b", "c", "d" };

    [Fact]
    public void PicksReturnEveryElementOfTheSourceAndNothingElse()
    {
        var fromArray = new HashSet<string>();
        var selectOne = new HashSet<string>();
        // With four names, the chance that 200 draws miss one is about 4 × 0.75^200, so a missing
        // name points at the picker rather than chance.
        for (int i = 0; i < 200; i++)
        {
            fromArray.Add(Names.FromArray());
            selectOne.Add(Names.Where(n => n != "d").SelectOne());
        }

        Assert.Equal(Names, fromArray.OrderBy(n => n));
        Assert.Equal(new[] { "a", "b", "c" }, selectOne.OrderBy(n => n));
        // A one-element list leaves only one possible pick.
        Assert.Equal(7, RandomEx.FromArray(new List<int> { 7 }));
    }

    [Fact]
    public void ShuffleReordersWithoutLosingElements()
    {
        var original = Enumerable.Range(0, 20).ToList();
        var orders = new HashSet<string>();
        for (int i = 0; i < 10; i++)
        {
            var list = new List<int>(original);
            RandomEx.Shuffle(list);
            Assert.Equal(original, list.OrderBy(n => n));
            orders.Add(string.Join(",", list));
        }

        // If ten shuffles of twenty elements all gave one order, the list would not really be
        // reordered.
        Assert.True(orders.Count > 1);
    }

    [Fact]
    public void ShuffleWithAGivenGeneratorRepeatsForTheSameSeed()
    {
        var first = Enumerable.Range(0, 20).ToList();
        var second = Enumerable.Range(0, 20).ToList();

        RandomEx.Shuffle(new System.Random(42), first);
        RandomEx.Shuffle(new System.Random(42), second);

        Assert.Equal(first, second);
        // With seed 42, the shuffled list differs from 0..19 in order.
        Assert.NotEqual(Enumerable.Range(0, 20), first);
        Assert.Equal(Enumerable.Range(0, 20), first.OrderBy(n => n));
    }

    [Fact]
    public void RollDieSumsCountDiceOfTheGivenSides()
    {
        var totals = new HashSet<int>();
        for (int i = 0; i < 2000; i++)
        {
            int total = RandomEx.RollDie(2, 6);
            Assert.InRange(total, 2, 12);
            totals.Add(total);
        }

        // Two thousand rolls of 2d6 must reach every total from 2 to 11 + 1; three one-sided dice
        // always sum to 3.
        Assert.Equal(Enumerable.Range(2, 11), totals.OrderBy(n => n));
        Assert.Equal(3, RandomEx.RollDie(3, 1));
    }
}
