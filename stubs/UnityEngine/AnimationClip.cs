// Stand-in for the Unity engine: an animation clip asset, with its length in seconds.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
