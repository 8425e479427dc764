/*
 * Point helpers: squared distance, where (0,0) to (3,4) gives 25, and conversion to Vector2.
 */
using UnityEngine;

public static class PointEx
{
    public static int DistanceSqr(this Point a, Point b)
    {
        int dx = a.X - b.X;
        int dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }

    public static Vector2 ToVector2(this Point p)
    {
        return new Vector2(p.X, p.Y);
    }
}
