// Stand-in for the Unity engine: a GUI skin, holding its styles by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUISkin : ScriptableObject
    {
        private readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>();

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style;
            if (!m_styles.TryGetValue(styleName, out style))
            {
                style = new GUIStyle();
                m_styles[styleName] = style;
            }
            return style;
        }
    }
}
