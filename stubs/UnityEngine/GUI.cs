// Stand-in for the Unity engine: the immediate-mode GUI; it draws nothing, its buttons answer queued clicks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<Rect> s_groups = new List<Rect>();
        static GUISkin s_defaultSkin;
        static GUISkin s_skin;

        public static Color color { get; set; } = Color.white;

        public static Color contentColor { get; set; } = Color.white;

        public static int depth { get; set; }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            get
            {
                if (s_skin == null)
                {
                    s_skin = s_defaultSkin ?? (s_defaultSkin = ScriptableObject.CreateInstance<GUISkin>());
                }
                return s_skin;
            }
            set { s_skin = value; }
        }

        public static void BeginGroup(Rect position)
        {
            s_groups.Add(Absolute(position));
        }

        public static void EndGroup()
        {
            s_groups.RemoveAt(s_groups.Count - 1);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity; Label and both DrawTexture methods are empty
        /// too.
        /// </summary>
        public static void Box(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            Event e = Event.current;
            // Any left-button MouseUp inside the rect counts as a click here, even if the press
            // began elsewhere, while Unity needs the press to start on the button.
            if ((e.type != EventType.MouseDown && e.type != EventType.MouseUp) || e.button != 0 || !Contains(Absolute(position), e.m_mouse))
            {
                return false;
            }
            if (s_groups.Count > 0 && !Contains(s_groups[s_groups.Count - 1], e.m_mouse))
            {
                return false;
            }
            bool clicked = e.type == EventType.MouseUp;
            e.Use();
            return clicked;
        }

        public static void Label(Rect position, string text)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
        }

        /// <summary>
        /// Returns the text as given, just as VerticalScrollbar returns its value as given, while
        /// in Unity the user can type into the one and drag the other.
        /// </summary>
        public static string TextArea(Rect position, string text)
        {
            return text;
        }

        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue)
        {
            return value;
        }

        internal static void BeginOnGUI(int scriptDepth)
        {
            s_groups.Clear();
            s_skin = null;
            matrix = Matrix4x4.identity;
            depth = scriptDepth;
        }

        internal static void ResetState()
        {
            BeginOnGUI(0);
            color = Color.white;
            contentColor = Color.white;
        }

        static Rect Absolute(Rect r)
        {
            if (s_groups.Count > 0)
            {
                Rect group = s_groups[s_groups.Count - 1];
                r = new Rect(r.x + group.x, r.y + group.y, r.width, r.height);
            }
            return r;
        }

        static bool Contains(Rect r, Vector2 point)
        {
            Vector3 a = matrix.MultiplyPoint(new Vector3(r.x, r.y, 0f));
            Vector3 b = matrix.MultiplyPoint(new Vector3(r.xMax, r.yMax, 0f));
            return point.x >= Mathf.Min(a.x, b.x) && point.x < Mathf.Max(a.x, b.x) && point.y >= Mathf.Min(a.y, b.y) && point.y < Mathf.Max(a.y, b.y);
        }
    }
}
