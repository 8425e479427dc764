/*
 * Precomputes shortest paths between every pair of tiles with Floyd–Warshall, so distance and path
 * queries are table lookups. Tiles are numbered row by row as x + y * width. m_dist holds path
 * costs, with int.MaxValue meaning unreachable. m_next holds an intermediate tile for rebuilding a
 * route, with -1 when there is none. The optional cost table is passed unchanged to the map's
 * GetCost.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilePaths
{
    private ITileMap m_map;
    /// <summary>
    /// Both tables are n by n with n = width * height, so a 10 by 10 map needs 100 by 100 entries
    /// each. Building them takes on the order of n cubed steps.
    /// </summary>
    private int[,] m_dist;
    private int[,] m_next;
    private byte[] m_transitionCosts;

    public TilePaths(ITileMap map)
    {
        m_map = map;
        m_transitionCosts = null;

        // Prime the table of distances and next-hops to infinity/none.
        CalculatePaths();
    }

    public TilePaths(ITileMap map, byte[] costs)
    {
        m_map = map;
        m_transitionCosts = costs;

        // Prime the table of distances and next-hops to infinity/none.
        CalculatePaths();
    }

    public int ConnectedArea(Point p)
    {
        return ConnectedArea(PointToIndex(p));
    }

    /// <summary>
    /// Returns the sum of the finite distances from tile p to every tile it can reach; unreachable
    /// tiles are left out.
    /// </summary>
    public int ConnectedArea(int p)
    {
        int total = 0;
        for (int j = 0; j < (m_map.Width * m_map.Height); ++j)
        {
            int d = m_dist[p, j];
            if (d != int.MaxValue)
            {
                total += d;
            }
        }
        return total;
    }

    public int Distance(Point p0, Point p1)
    {
        return Distance(PointToIndex(p0), PointToIndex(p1));
    }

    public int Distance(int p0, int p1)
    {
        return m_dist[p0, p1];
    }

	public bool HasPath(Point from, Point to)
	{
        int i = PointToIndex(from);
        int j = PointToIndex(to);
		return int.MaxValue != m_dist[i, j];
	}

    private int PointToIndex(Point p)
    {
        // Worked example: on a map 10 wide, (3,2) maps to 3 + 2*10 = 23.
        return p.X + (p.Y * m_map.Width);
    }

    private Point IndexToPoint(int i)
    {
        return new Point(i % m_map.Width, i / m_map.Width);
    }

    /// <summary>
    /// Appends only the tiles strictly between i and j, split recursively around the stored
    /// midpoint k; a -1 means i and j are joined directly.
    /// </summary>
    private void BuildPath(List<Point> path, int i, int j)
    {
        int k = m_next[i, j];
        if (k == -1)
        {
            return;
        }

        BuildPath(path, i, k);
        path.Add(IndexToPoint(k));
        BuildPath(path, k, j);
    }

    public List<Point> GetPath(Point from, Point to)
    {
        if (HasPath(from, to))
        {
            var path = new List<Point>();
            int u = PointToIndex(from);
            int v = PointToIndex(to);
            // The endpoints are added here because BuildPath leaves them out. When from equals to,
            // the distance is 0 and the list holds that point twice.
            path.Add(from);
            BuildPath(path, u, v);
            path.Add(to);
            return path;
        }

        return null;
    }

    /// <summary>
    ///  https://en.wikipedia.org/wiki/Floyd%E2%80%93Warshall_algorithm
    /// </summary>
    private void CalculatePaths()
    {
        int n = m_map.Width * m_map.Height;
        m_dist = new int[n, n];
        m_next = new int[n, n];

        for (int j = 0; j < n; ++j)
        {
            for (int k = 0; k < n; ++k)
            {
                m_dist[j, k] = int.MaxValue;
                m_next[j, k] = -1;
            }
        }

        for (int i = 0; i < n; ++i)
        {
            m_dist[i, i] = 0;
        }

        foreach (Point p in m_map.TileLocations)
        {
            foreach (Point np in m_map.Neighbours(p))
            {
                int pIndex = p.X + (p.Y * m_map.Width);
                int npIndex = np.X + (np.Y * m_map.Width);
                // Edges are set one way only, from p to each neighbour, so a cost that differs by
                // direction gives different distances each way.
                m_dist[pIndex, npIndex] = m_map.GetCost(m_transitionCosts, p, np);
            }
        }

        for (int k = 0; k < n; ++k)
        {
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < n; ++j)
                {
                    // Both parts are checked against int.MaxValue before adding, so an unreachable
                    // leg is never added into a sum.
                    if (m_dist[i, k] != int.MaxValue
                     && m_dist[k, j] != int.MaxValue
                     && (m_dist[i, k] + m_dist[k, j]) < m_dist[i, j])
                    {
                        m_dist[i, j] = m_dist[i, k] + m_dist[k, j];
                        m_next[i, j] = k;
                    }
                }
            }
        }
    }
}
