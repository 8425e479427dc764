// Stand-in for the Unity engine: a sound asset (placeholder, no samples).
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
