/*
 * Random helpers built on Unity's global generator, except SelectOne, which defers to RNG, and the
 * Shuffle overload that takes its own System.Random.
 */
using System.Collections.Generic;
using System.Linq;
using DungeonGenerator;

public static class RandomEx
{
	public static T FromArray<T>(this IEnumerable<T> source)
	{
		// Unity's integer Range excludes its maximum, so the index falls in 0..Count − 1. An empty
		// source gives index 0, and ElementAt then throws.
		return source.ElementAt(UnityEngine.Random.Range(0, source.Count()));
	}

	public static T SelectOne<T>(this IEnumerable<T> source)
	{
		return RNG.SelectOne(source);
	}

	public static void Shuffle<T>(this IList<T> list)
	{
		// Walks from the last position down, swapping each with a random index from 0 to itself
		// inclusive, so every ordering is equally likely.
		for(int i = list.Count - 1; i > 0; --i)
		{
			Swap(list, i, UnityEngine.Random.Range(0, i + 1));
		}
	}

	public static void Shuffle<T>(System.Random rng, IList<T> list)
	{
		for(int i = list.Count - 1; i > 0; --i)
		{
			Swap(list, i, rng.Next(0, i + 1));
		}
	}

	public static int RollDie(int count, int sides)
	{
		int total = 0;
		for(int i = 0; i < count; ++i)
		{
			// Each die gives 1..sides: RollDie(2, 6) totals 2 to 12, and a count of 0 returns 0.
			total += UnityEngine.Random.Range(1, sides + 1);
		}
		return total;
	}

	static void Swap<T>(IList<T> list, int a, int b)
	{
		T tmp = list[a];
		list[a] = list[b];
		list[b] = tmp;
	}
}
