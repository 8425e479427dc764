// Stand-in for the Unity engine: keyboard keys (Unity's values).
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Minus = 45,
        Equals = 61,
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        X = 120,
        Z = 122,
        KeypadMinus = 269,
        KeypadPlus = 270,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }
}
