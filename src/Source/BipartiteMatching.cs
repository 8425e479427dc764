using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Hopcroft-Karp maximum matching. G1 uses indices 0 to sizeG1-1 and G2 the following sizeG2
/// indices. adj is indexed by these combined indices.
/// </summary>
class BipartiteMatching
{
	bool[,] Adjacency;

	public int[] PairG1;
	public int[] PairG2;

	public int NIL;
	int[] Dist;

	int g1Start;
	int g1End;
	int g2Start;
	int g2End;

	public BipartiteMatching(bool[,] adj, int sizeG1, int sizeG2)
	{
		Adjacency = adj;
		g1Start = 0;
		g1End = g1Start + sizeG1;
		g2Start = g1End;
		g2End = g2Start + sizeG2;

		//need +1 for dummy NIL node
		NIL = g2End;
		Dist = new int[g2End + 1];

		PairG1 = Enumerable.Repeat(NIL, g2End).ToArray();
		PairG2 = Enumerable.Repeat(NIL, g2End).ToArray();
	}

	/// <summary>
	/// Returns the number of pairs added. On a fresh instance that is the maximum matching size.
	/// </summary>
	public int HopcroftKarp()
	{
		// result initialize with 0
		int result = 0;
		// keep updating while BFS is True
		while (BFS())
		{
			// for loop
			for (int u = g1Start; u < g1End; ++u)
				// if condition to match
				if (PairG1[u] == NIL && DFS(u))
					// update for result
					++result;
		}
		return (result);
		
	}

	private bool DFS(int v)
	{
		if (v != NIL)
		{
			for (int i = g2Start; i < g2End; i++)
				// if condition for DFS
				if (Adjacency[v, i] && Dist[PairG2[i]] == Dist[v] + 1 && DFS(PairG2[i]))
				{
					// update matching
					PairG2[i] = v;
					PairG1[v] = i;
					return (true);
				}
			// set Dist false if no match found
			Dist[v] = int.MaxValue;
			return (false);
		}
		// Reaching NIL means the path ended at a free G2 vertex.
		return (true);

	}

	private bool BFS()
	{
		Queue<int> Q = new Queue<int>();
		for (int i = g1Start; i < g1End; i++)
		{  //if pair is null
			if (PairG1[i] == NIL)
			{
				Dist[i] = 0; //make Distance for pair as 0
				Q.Enqueue(i); //enqueue as Distance 0 distance to matching
			}
			else
				Dist[i] = int.MaxValue; // make other Distance to be max which is to be updated
		}
		Dist[NIL] = int.MaxValue; //assign Distance to NILL
		while (Q.Count > 0)
		{
			int v = Q.Dequeue(); //Dequeue the first value
			if (Dist[v] < Dist[NIL])
			{
				for (int i = g2Start; i < g2End; i++)
				{
					if (Adjacency[v, i] && Dist[PairG2[i]] == int.MaxValue)
					{
						Dist[PairG2[i]] = Dist[v] + 1;
						Q.Enqueue(PairG2[i]);
					}
				}
			}
		}
		// True when an augmenting path to a free G2 vertex exists.
		return (Dist[NIL] != int.MaxValue); // find if path to NIL is Distance

	}
}
