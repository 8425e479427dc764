/*
 * Signals a dungeon generation failure. The message carries the current RNG seed, the note and the
 * stack trace, so the failing run can be repeated from that seed.
 */
using System;

namespace DungeonGenerator
{
    public class GenerationException : Exception
    {
        public GenerationException(string note) :
            base(string.Format("Dungeon generation error ({0}): {1}\n{2}\n", RNG.Seed, note, Environment.StackTrace))
        {
        }
    }
}
