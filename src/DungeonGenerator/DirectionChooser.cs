/*
 * Chooses carving directions without repeats. The constructor either keeps the previous direction
 * or, with probability randomness, draws a random one. GetNextDirection then draws untried
 * directions until all four have been used, and returns false after that.
 */
using UnityEngine;

namespace DungeonGenerator
{
    public class DirectionChooser
    {
        public DirectionChooser(Direction prevDir, double randomness)
        {
            // A randomness of 0.3 picks a fresh direction about 30% of the time; NextDouble lies
            // in [0, 1), so a value of 1 always picks a fresh one.
            if (RNG.Instance.NextDouble() <= randomness)
            {
                GetNextDirection();
            }
            else
            {
                Direction = prevDir;
            }

            m_visited |= (1 << (int)Direction);
        }

        public Direction Direction { get; private set; }

        public bool GetNextDirection()
        {
            // Can't go anywhere
            if (m_visited == 0x0F)
                return false;

            // Redraws until it hits an untried bit; the 0x0F check above guarantees that one is
            // free.
            do
            {
                Direction = (Direction)RNG.Instance.Next(0, 4);
            }
            while ((m_visited & (1 << (int)Direction)) != 0);

            m_visited |= (1 << (int)Direction);
            return true;
        }

        /// <summary>
        /// Bitmask of the directions already tried.
        /// </summary>
        private int m_visited = 0;
    }
}
