using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// This is Dijkstra over the whole map. Each tile is stored by the flat index x + y * Width.
/// </summary>
public class PathFinder
{
    private ITileMap m_map;

    public PathFinder(ITileMap map)
    {
        m_map = map;
    }

    int PointToIndex(Point p)
    {
        return p.X + p.Y * m_map.Width;
    }

    Point IndexToPoint(int i)
    {
        return new Point(i % m_map.Width, i / m_map.Width);
    }

    // remove and close the node with the lowest distance
    int ExtractBest(List<int> open, System.Collections.BitArray closed, int[] dist)
    {
        // The caller must pass a non-empty open list. The search is linear, so a full path search
        // costs O(n²) in the number of tiles.
        int bestIndex = 0;
        int best = open[bestIndex];
        int bestDist = dist[best];

        for (int i = 1; i < open.Count; i++)
        {
            int current = open[i];
            // The comparison is strict, so on equal distances the node earliest in the open list
            // wins.
            if (bestDist > dist[current])
            {
                bestIndex = i;
                best = current;
                bestDist = dist[current];
            }
        }

        closed.Set(best, true);
        open.RemoveAt(bestIndex);
        return best;
    }

    public int GetTileDistance(Point from, Point to)
    {
        return System.Math.Abs(from.X - to.X) + System.Math.Abs(from.Y - to.Y);
    }

    public WorldPath GetPath(Point from, Point to, byte[] costs)
    {
        var sw = new Stopwatch();
        sw.Start();

        int fromi = PointToIndex(from);
        int toi = PointToIndex(to);

        // distances for the pathing
        int[] dist = new int[m_map.Width * m_map.Height];

        // node parent
        int[] prev = new int[m_map.Width * m_map.Height];

        // nodes to visit
        List<int> open = new List<int>(m_map.Width * m_map.Height);

        // visited nodes
        System.Collections.BitArray closed = new System.Collections.BitArray(m_map.Width * m_map.Height, false);

        // initialize all nodes, no parent, infinite distance, and add them to the open list

        for (int i = 0; i < dist.Length; i++)
        {
            // int.MaxValue marks a node not yet reached. int.MinValue in prev marks "no parent",
            // and the path walk below stops there.
            dist[i] = int.MaxValue;
            prev[i] = int.MinValue;

            open.Add(i);
        }

        // start node has zero distance
        dist[fromi] = 0;

int currenti = fromi;

        // perform Dijkstra search
        while (open.Count > 0)
        {
            // get the node in the open list with the minimum pathing distance
            currenti = ExtractBest(open, closed, dist);

            // convert back to a map point
            Point current = IndexToPoint(currenti);

            // target reached, end the search
            if (toi == currenti)
                break;

            // if there is no path to the next from the start, we're stuck
            if(dist[currenti] == int.MaxValue)
            {
                // The best open node is unreachable, so every remaining node is too. Stopping here
                // also keeps int.MaxValue from having a cost added to it.
                break;
            }

                // for each neighbour
                foreach (Point next in m_map.Neighbours(current))
                {
                    
                    // Neighbours only returns points inside the map, so this index is always
                    // within the arrays.
                    int nexti = PointToIndex(next);

                    // if neighbour is closed, ignore, otherwise it's something we haven't seen, continue:
                    if (!closed.Get(nexti))
                    {
                        // calculate distance
                        int newDist = dist[currenti] + m_map.GetCost(costs, current, next);

                        // if distance is better, update the distance array and set the current node as the parent
                        if (newDist < dist[nexti])
                        {
                            dist[nexti] = newDist;
                            prev[nexti] = currenti;
                        }
                    }
                }
            }

        // Every tile starts in the open list, so the loop either extracts the target or stops on
        // an unreachable node. A finite distance here means the target was reached.
        if (dist[currenti] == int.MaxValue)
        {
            return null;
        }

        // start building a list of points that will become the path
        List<Point> path = new List<Point>();
        // The walk goes back from the target until it reaches the start, whose parent stays
        // int.MinValue. Both endpoints are included in the path.
        int curri = toi;

        // go through the pathing list prev

        while (curri != int.MinValue)
        {
            path.Add(IndexToPoint(curri));
            curri = prev[curri];
        }

        // reverse path so it is from the source to the target
        path.Reverse();

        sw.Stop();
        // This logs on every successful search.
        UnityEngine.Debug.Log("Path Time " + sw.ElapsedMilliseconds);
        return new WorldPath { Path = path };
    }
}
