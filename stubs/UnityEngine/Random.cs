// Stand-in for the Unity engine: the seeded random number generator (xorshift128, seeded as Unity seeds it).
namespace UnityEngine
{
    public static class Random
    {
        private static int s_seed;
        private static uint s_x;
        private static uint s_y;
        private static uint s_z;
        private static uint s_w;

        static Random()
        {
            // Every run starts from the same fixed seed, so the sequence repeats unless seed is
            // set; Unity seeds itself differently each run.
            seed = 0;
        }

        public static int seed
        {
            get { return s_seed; }
            set
            {
                s_seed = value;
                s_x = (uint)value;
                s_y = s_x * 1812433253u + 1u;
                s_z = s_y * 1812433253u + 1u;
                s_w = s_z * 1812433253u + 1u;
            }
        }

        public static float value
        {
            get { return (Next() & 0x7FFFFFu) / 8388607f; }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return min + (int)(Next() % (uint)(max - min));
        }

        private static uint Next()
        {
            uint t = s_x ^ (s_x << 11);
            s_x = s_y;
            s_y = s_z;
            s_z = s_w;
            s_w = s_w ^ (s_w >> 19) ^ t ^ (t >> 8);
            return s_w;
        }
    }
}
