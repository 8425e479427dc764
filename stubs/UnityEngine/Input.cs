// Stand-in for the Unity engine: Input and Event, fed by the input that Engine queues.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; } = Engine.ScreenCentre;

        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }
    }

    public class Event
    {
        internal Vector2 m_mouse;

        public static Event current { get; set; }

        public EventType type { get; set; }

        public KeyCode keyCode { get; set; }

        public int button { get; set; }

        /// <summary>
        /// True only for keyDown here, while Unity's isKey is also true for key-up events.
        /// </summary>
        public bool isKey
        {
            get { return type == EventType.keyDown; }
        }

        public void Use()
        {
            type = EventType.Used;
        }
    }
}
