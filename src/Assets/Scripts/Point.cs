/*
 * A mutable integer 2D coordinate with component-wise arithmetic, value equality on X and Y, and
 * an ordering that compares X first and then Y. Translate changes the point in place, while
 * GetOffset and the + and - operators return a new point and leave their operands as they were.
 */
using System;
using System.Xml.Serialization;

public struct Point : IComparable<Point>
{
    public int X;
    public int Y;

    public Point(int x, int y)
    {
        X = x;
        Y = y;
    }

    public void Translate(Point p)
    {
        X += p.X;
        Y += p.Y;
    }

    /// <summary>
    /// Copies this struct into res and translates the copy, so the caller's point is unchanged; (2,
    /// 3).GetOffset((1, -1)) gives (3, 2).
    /// </summary>
    public Point GetOffset(Point p)
    {
        Point res = this;
        res.Translate(p);
        return res;
    }

    public Point GetOffset(int x, int y)
    {
        Point res = this;
        res.Translate(new Point(x, y));
        return res;
    }

    public override bool Equals(object obj)
    {
        if(obj is Point)
        {
            return (Point)obj == this;
        }

        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", X, Y);
    }

    /// <summary>
    /// Orders by X and uses Y only to break ties, so (1, 5) sorts before (2, 0) and (1, 2) before
    /// (1, 5); the &lt; and &gt; operators follow the same order.
    /// </summary>
    public int CompareTo(Point other)
    {
        int comp = X.CompareTo(other.X);
        if (0 == comp)
            comp = Y.CompareTo(other.Y);

        return comp;
    }

    /// <summary>
    /// Euclidean distance from the origin; (3, 4) gives 5.
    /// </summary>
    public float GetLength()
    {
        return (float)Math.Sqrt(X * X + Y * Y);
    }

    public static bool operator <(Point p0, Point p1)
    {
        if (p0.X < p1.X)
            return true;

        return p0.X == p1.X && p0.Y < p1.Y;
    }

    public static bool operator >(Point p0, Point p1)
    {
        if (p0.X > p1.X)
            return true;

        return p0.X == p1.X && p0.Y > p1.Y;
    }

    public static bool operator ==(Point p0, Point p1)
    {
        return p0.X == p1.X && p0.Y == p1.Y;
    }

    public static bool operator !=(Point p0, Point p1)
    {
        return p0.X != p1.X || p0.Y != p1.Y;
    }

    public static Point operator +(Point p0, Point p1)
    {
        return new Point(p0.X + p1.X, p0.Y + p1.Y);
    }

    public static Point operator -(Point p0, Point p1)
    {
        return new Point(p0.X - p1.X, p0.Y - p1.Y);
    }
}
