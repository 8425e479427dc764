// Stand-in for the Unity engine: a legacy animation component, kept with its clip.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
    }
}
