// Stand-in for the Unity engine: GUI event types (Unity's values; keyDown is Unity 4's name).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        keyDown = 4,
        Repaint = 7,
        Layout = 8,
        Used = 12
    }
}
