// Stand-in for the Unity engine: the listener, with the master volume.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
