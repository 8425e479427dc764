// Stand-in for the Unity engine: a particle system, kept with its duration and drawing nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration { get; set; }
    }
}
