// Stand-in for the Unity engine: texture coordinate wrapping (Repeat is the default).
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }
}
