// Stand-in for the Unity engine: the scene's render settings, kept and not drawn.
namespace UnityEngine
{
    public class RenderSettings : Object
    {
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static FogMode fogMode { get; set; }
    }
}
