using System;
using System.Collections.Generic;
using UnityEngine;

public static class WorldGenerator
{
    // map width per GameWorldSize; rows are 13 px apart and columns 24 px, so twice as many rows keeps the map square
    static readonly int[] s_widths = { 20, 32, 48, 64, 80, 96 };

    // Terrain 0..6 from two noise fields (elevation with the map edges sunk into the sea, and moisture).
    // Seeds the game's random numbers, so the rest of the world's generation follows from the same seed.
    public static TileMap Generate2(WorldGeneratorSettings settings)
    {
        UnityEngine.Random.seed = settings.Seed;
        int w = s_widths[(int)settings.Size];
        TileMap map = new TileMap(w, w * 2);
        float[,] elevation = Noise(map.Width, map.Height);
        float[,] moisture = Noise(map.Width, map.Height);
        for (int y = 0; y < map.Height; ++y)
        {
            for (int x = 0; x < map.Width; ++x)
            {
                float dx = 2f * (x + 0.5f) / map.Width - 1f;
                float dy = 2f * (y + 0.5f) / map.Height - 1f;
                float edge = Math.Max(Math.Abs(dx), Math.Abs(dy));
                float e = 0.6f * elevation[x, y] + 0.35f * (1f - edge * edge);
                TerrainType t = TerrainType.Grass;
                if (e < 0.42f)
                    t = TerrainType.Water;
                else if (e > 0.8f)
                    t = TerrainType.Mountains;
                else if (e > 0.72f)
                    t = TerrainType.Hills;
                else if (e < 0.46f)
                    t = TerrainType.Sand;
                else if (moisture[x, y] > 0.65f)
                    t = TerrainType.Swamp;
                else if (moisture[x, y] > 0.55f)
                    t = TerrainType.Forest;
                map[x, y] = (byte)t;
            }
        }
        return map;
    }

    // Three octaves of smoothly interpolated random grids, 0..1.
    static float[,] Noise(int w, int h)
    {
        float[,] result = new float[w, h];
        int[] cells = { 8, 4, 2 };
        float[] weights = { 0.55f, 0.3f, 0.15f };
        for (int o = 0; o < cells.Length; ++o)
        {
            int c = cells[o];
            float[,] grid = new float[w / c + 2, h / (2 * c) + 2];
            for (int gy = 0; gy < grid.GetLength(1); ++gy)
            {
                for (int gx = 0; gx < grid.GetLength(0); ++gx)
                    grid[gx, gy] = UnityEngine.Random.value;
            }
            for (int y = 0; y < h; ++y)
            {
                for (int x = 0; x < w; ++x)
                {
                    float fx = (float)x / c, fy = (float)y / (2 * c);
                    int ix = (int)fx, iy = (int)fy;
                    float tx = fx - ix, ty = fy - iy;
                    tx = tx * tx * (3f - 2f * tx);
                    ty = ty * ty * (3f - 2f * ty);
                    float top = Mathf.Lerp(grid[ix, iy], grid[ix + 1, iy], tx);
                    float bottom = Mathf.Lerp(grid[ix, iy + 1], grid[ix + 1, iy + 1], tx);
                    result[x, y] += weights[o] * Mathf.Lerp(top, bottom, ty);
                }
            }
        }
        return result;
    }

    // The land tile nearest the centre (with a little jitter) whose neighbours and the ring beyond them are on the map.
    public static Point PlaceTown(TileMap terrain)
    {
        Point centre = new Point(terrain.Width / 2, terrain.Height / 2);
        Point best = centre;
        int bestDist = int.MaxValue;
        for (int y = 2; y < terrain.Height - 2; ++y)
        {
            for (int x = 2; x < terrain.Width - 2; ++x)
            {
                Point p = new Point(x, y);
                if (terrain[p] == (byte)TerrainType.Water || terrain.Neighbours(p).Exists(n => terrain[n] == (byte)TerrainType.Water))
                    continue;
                int dist = p.DistanceSqr(centre) + UnityEngine.Random.Range(0, 16);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = p;
                }
            }
        }
        return best;
    }

    // Distinct land points off the existing objects, away from the town, spread out where the map allows:
    // exactly four pillars, a forge, four towers, then outposts (with free tiles below them for their lots), mines,
    // treasure and other places, the last four in numbers that grow with the map.
    public static List<WorldInterestPoint> GenerateInterestPoints(GameWorldSize size, TileMap terrain, PathFinder pather, Point townPos, WorldObject[,] objectLayer)
    {
        int area = terrain.Width * terrain.Height;
        var wanted = new[]
        {
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Pillar, 4),
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Forge, 1),
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Tower, 4),
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Outpost, 2 + area / 700),
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Mine, 1 + area / 500),
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Treasure, area / 150),
            new KeyValuePair<WorldInterestPointType, int>(WorldInterestPointType.Interest, area / 120),
        };

        var blocked = new HashSet<Point>(terrain.Neighbours(townPos));
        blocked.Add(townPos);
        foreach (Point n in terrain.Neighbours(townPos))
            blocked.UnionWith(terrain.Neighbours(n));
        Func<Point, bool> free = p => terrain.IsPointValid(p) && !blocked.Contains(p) && objectLayer[p.X, p.Y] == null;

        var candidates = new List<Point>();
        foreach (Point p in terrain.TileLocations)
        {
            if (terrain[p] != (byte)TerrainType.Water && free(p))
                candidates.Add(p);
        }
        RandomEx.Shuffle(candidates);

        var result = new List<WorldInterestPoint>();
        foreach (var kind in wanted)
        {
            bool outpost = kind.Key == WorldInterestPointType.Outpost;
            for (int i = 0; i < kind.Value; ++i)
            {
                // first try keeping 4 tiles from every other point, then settle for any free tile
                int found = -1;
                for (int spacing = 16; spacing >= 0 && found < 0; spacing -= 16)
                {
                    found = candidates.FindIndex(p => free(p)
                        && (!outpost || (free(terrain.GetNeighbour(p, 2)) && free(terrain.GetNeighbour(p, 3))))
                        && result.TrueForAll(ip => ip.Location.DistanceSqr(p) >= spacing));
                }
                if (found < 0)
                    break;
                Point point = candidates[found];
                candidates.RemoveAt(found);
                result.Add(new WorldInterestPoint { Location = point, Type = kind.Key });
                blocked.Add(point);
                blocked.UnionWith(terrain.Neighbours(point));
            }
        }
        return result;
    }
}
