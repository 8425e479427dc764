/*
 * Blends linearly between two fixed colors; Color.Lerp clamps t to 0..1, so 0.5 gives the
 * midpoint.
 */
using UnityEngine;

public class ColorGradient
{
    Color m_from;
    Color m_to;

    public ColorGradient(Color from, Color to)
    {
        m_from = from;
        m_to = to;
    }

    public Color GetColor(float t)
    {
        return Color.Lerp(m_from, m_to, t);
    }
}
