/*
 * Provides one shared static random source for the generator. CreateInstance reseeds it and
 * records the seed for error messages, and the SelectOne helpers return a uniformly random
 * element.
 */
using System.Linq;
using System;
using System.Collections.Generic;

namespace DungeonGenerator
{
    public class RNG
    {
        /// <summary>
        /// Seeded with 0 until CreateInstance is called.
        /// </summary>
        public static Random Instance = new Random(Seed);
        public static int Seed = 0;

        public static void CreateInstance(int seed)
        {
            Seed = seed;
            Instance = new Random(seed);
        }

        public static T SelectOne<T>(T[] array)
        {
            return array[Instance.Next(0, array.Length)];
        }

        public static T SelectOne<T>(List<T> list)
        {
            return list[Instance.Next(0, list.Count)];
        }

        /// <summary>
        /// Enumerates the set up to twice, once for Count and once for ElementAt; an empty
        /// collection throws in every overload.
        /// </summary>
        public static T SelectOne<T>(IEnumerable<T> set)
        {
            return set.ElementAt(Instance.Next(0, set.Count()));
        }
    }
}
