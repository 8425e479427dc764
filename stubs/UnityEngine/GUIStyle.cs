// Stand-in for the Unity engine: a GUI style, measuring text with a fixed glyph size.
using System;

namespace UnityEngine
{
    public class GUIStyle
    {
        private const int GlyphWidth = 7;
        private const int LineHeight = 12;

        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = content.text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * GlyphWidth, lines.Length * LineHeight);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            // Words wrap at the width; a word longer than a line breaks across lines.
            int perLine = Math.Max(1, (int)(width / GlyphWidth));
            int lines = 0;
            foreach (string paragraph in content.text.Split('\n'))
            {
                lines++;
                int used = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    if (used > 0 && used + 1 + word.Length > perLine)
                    {
                        lines++;
                        used = 0;
                    }
                    used += (used > 0 ? 1 : 0) + word.Length;
                    while (used > perLine)
                    {
                        lines++;
                        used -= perLine;
                    }
                }
            }
            return lines * LineHeight;
        }
    }
}
