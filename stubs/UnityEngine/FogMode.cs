// Stand-in for the Unity engine: fog falloff.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1
    }
}
