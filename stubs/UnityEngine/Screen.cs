// Stand-in for the Unity engine: the screen, 320 x 240 so that game coordinates are screen coordinates.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width
        {
            get { return 320; }
        }

        public static int height
        {
            get { return 240; }
        }
    }
}
