using Xunit;

public class OutpostMatchingTests
{
    // Nodes 0..2 are outpost types, 3..5 locations (as World.cs builds the graph).
    static bool[,] Graph(params int[] edges)
    {
        // A 6x6 matrix fixes the graph at three types and three locations.
        var adj = new bool[6, 6];
        for (int i = 0; i < edges.Length; i += 2)
        {
            // Edges go only from type to location; the reverse entry stays false.
            adj[edges[i], edges[i + 1]] = true;
        }
        return adj;
    }

    [Fact]
    public void EveryTypeGetsALocationWhenPossible()
    {
        // Type 0 fits locations 3 and 4, type 1 only 3, type 2 only 4 and 5.
        var bm = new BipartiteMatching(Graph(0, 3, 0, 4, 1, 3, 2, 4, 2, 5), 3, 3);

        // Type 1 can only have location 3, so type 0 must take 4 and type 2 must take 5.
        Assert.Equal(3, bm.HopcroftKarp());
        Assert.Equal(3, bm.PairG1[1]);
        Assert.Equal(4, bm.PairG1[0]);
        Assert.Equal(5, bm.PairG1[2]);
        Assert.Equal(1, bm.PairG2[3]);
    }

    [Fact]
    public void TypesWithoutAFreeLocationStayUnmatched()
    {
        // Types 0 and 1 both fit only location 3; type 2 fits nothing.
        var bm = new BipartiteMatching(Graph(0, 3, 1, 3), 3, 3);

        Assert.Equal(1, bm.HopcroftKarp());
        Assert.Equal(bm.NIL, bm.PairG1[2]);
        Assert.Equal(bm.NIL, bm.PairG2[4]);
        Assert.Equal(bm.NIL, bm.PairG2[5]);
        // Exactly one of types 0 and 1 gets location 3; which one is not fixed.
        Assert.NotEqual(bm.PairG1[0] == bm.NIL, bm.PairG1[1] == bm.NIL);
    }
}
