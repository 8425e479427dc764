// Stand-in for the Unity engine: Time, advanced by a fixed step each Engine frame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; } = Engine.DeltaTime;

        public static float realtimeSinceStartup { get; internal set; }
    }
}
