using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

/// <summary>
/// A 2D data structure that represents a hex tile map of bytes
/// </summary>
public class TileMap : ITileMap
{
    /// <summary>
    /// Raw data of tiles
    /// </summary>
    public byte[] Tiles;

    /// <summary>
    /// Tile width
    /// </summary>
    public int TileW = 24;

    /// <summary>
    /// Tile height
    /// </summary>
    public int TileH = 26;

    /// <summary>
    /// offsets for all neighbour tile
    /// even and odd Y have different layouts
    ///     ooo
    ///    o.o  .-> x
    ///     ooo V
    ///      y
    /// </summary>
    [XmlIgnore]
    private static Point [] NeighbourOffsets = new Point[] { 
        new Point(-1, -1), new Point(-1,  0), new Point(-1,  1), new Point( 0,  1), new Point( 1,  0), new Point( 0, -1),
        new Point( 0, -1), new Point(-1,  0), new Point( 0,  1), new Point( 1,  1), new Point( 1,  0), new Point( 1, -1)
    };
    
    /// <summary>
    /// The width of the grid
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// The height of the grid
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// Default constructor
    /// </summary>
    public TileMap()
    {

    }

    /// <summary>
    /// Create a Tiles object with the specified width and height
    /// </summary>
    /// <param name="width">Map width</param>
    /// <param name="height">Map height</param>
    public TileMap(int width, int height)
    {
        Width = width;
        Height = height;
        // Tiles are stored row by row at x + y * Width. An x outside 0 to Width - 1 lands in a
        // neighbouring row instead of failing.
        Tiles = new byte[Width * Height];
    }

    /// <summary>
    /// Set a tile at x,y
    /// </summary>
    /// <param name="x">X position</param>
    /// <param name="y">Y poisition</param>
    /// <param name="tile">Tile index</param>
    public void SetTile(int x, int y, byte tile)
    {
        Tiles[x + y * Width] = tile;
    }

    /// <summary>
    /// Return a tile at x, y
    /// </summary>
    /// <param name="x">X position</param>
    /// <param name="y">Y position</param>
    /// <returns>Tile index</returns>
    public byte GetTile(int x, int y)
    {
        return Tiles[x + y * Width];
    }
    /// <summary>
    /// Get the cost of moving across a tile
    /// </summary>
    /// <param name="costs">Cost table to pull cost from</param>
    /// <param name="from">Tile moving from</param>
    /// <param name="to">Tile moving to</param>
    /// <returns>The cost of moving into tile "to"</returns>
    public byte GetCost(byte [] costs, Point from, Point to) {
        // The cost is looked up by the tile value at "to", so costs needs an entry for every tile
        // value on the map.
        return costs[this[to]];
    }

    /// <summary>
    /// Indexer for a tile
    /// </summary>
    /// <param name="x">X position</param>
    /// <param name="y">Y position</param>
    /// <returns>Tile index</returns>
    public byte this [int x, int y]
    {
        get { return GetTile(x, y); }
        set { SetTile(x, y, value); }
    }

    /// <summary>
    ///  Indexer for a tile
    /// </summary>
    /// <param name="p">X,Y pair of point</param>
    /// <returns>Tile index</returns>
    public byte this[Point p]
    {
        get { return GetTile(p.X, p.Y); }
        set { SetTile(p.X, p.Y, value); }
    }

    /// <summary>
    /// The serializer skips this computed sequence. It yields points row by row.
    /// </summary>
    [XmlIgnore]
    public IEnumerable<Point> TileLocations {
        get {
            for (int y = 0; y < Height; y++) {
                for (int x = 0; x < Width; x++) {
                    yield return new Point(x, y);
                }
            }
        }
    }
    
    public bool IsPointValid(Point p) 
    {
        return (p.X >= 0 && p.X < Width && p.Y >= 0 && p.Y < Height);
    }
    
    public Point GetNeighbour(Point p, int n) 
    {
        // n must be 0 to 5. For negative Y, Y % 2 can be -1, which makes the index negative.
        int ndx =  (p.Y % 2) * 6 + n;
        return p + NeighbourOffsets[ndx];
    }

    public bool IsNeighbourValid(Point p, int n) 
    {
        return IsPointValid(GetNeighbour(p, n));
    }

    public List<Point> Neighbours(Point p)
    {
        List<Point> result = new List<Point>();

        // Points off the map are dropped, so edge tiles have fewer than six neighbours.
        for (int i = 0; i < 6; i++)
        {
            Point n = GetNeighbour(p, i);

            if (IsPointValid(n))
                result.Add(n);
        }

        return result;
    }

    public bool IsNeighbour(Point p, Point n)
    {
        // The neighbour list is rebuilt on each call, and only points inside the map count.
        return Neighbours(p).Contains(n);
    }

    public Point TileToWorld(Point p)
    {
        return TileToWorld(p.X, p.Y);
    }

    public Point TileToWorld(int x, int y)
    {
        // Odd rows are shifted by half a tile width, and each row steps down half a tile height so
        // the rows interlock. With TileW 24 and TileH 26, tile (1, 1) gives (36, 13).
        return new Point(x * TileW + (y % 2) * TileW/2, y*TileH/2);
    }

    public Point TileCenterToWorld(int x, int y)
    {
        // With the default sizes this adds (12, 13).
        return TileToWorld(x, y) + new Point(TileW/2, TileH/2);
    }

    public Point TileCenterToWorld(Point p) {
        return TileCenterToWorld(p.X, p.Y);
    }

    public Point WorldToTile(Point world)
    {
        //convert screen coordinates to isometric coordinates
        int gw = TileW; // tile width
        int gh = TileH; // tile height
        int isoX = world.X / gw;        // x-position in isometric grid
        // This first guesses an even row from the vertical cell. The zone checks below move the
        // result onto an odd row when the point falls in a corner.
        int isoY = world.Y / gh * 2;    // y-position in isometric grid

        int cx = isoX * gw + gw / 2; // isometric tile center X
        int cy = (isoY / 2) * gh + gh / 2; // isometric tile center Y
        int dx = world.X - cx;  // difference to tile center
        int dy = cy - world.Y;  // difference to tile center

        // gh / 2 in the checks below uses integer division, which gives 13 with the default
        // height.
        float k = (float)gh / gw;

        // dy grows upwards. Each zone tests the point against one diagonal edge of the even-row
        // tile, for example world (36, 13) stays at tile (1, 0), the centre of that tile.
        if(dx < 0) 
        {
            if(dy > 0) 
            { //Red zone
                float dist = (k * dx + gh / 2 - dy); // signed distance to vertical red lower left edge divide by 2 or 2^2 if working with squared distance
                if(dist < 0) { isoX--; isoY--;}
            }
            else 
            { //Green zone
                float dist =  (-k * dx - gh / 2 - dy);  // signed distance to green bottom left edge 
                if(dist > 0) { isoX--; isoY++;}
            }
        }
        else // dx >= 0
        {
            if(dy > 0) 
            { //Blue zone
                float dist =  (-k * dx + gh / 2 - dy);  // signed distance to blue upper right edge 
                if(dist < 0) { isoY--;}
            }
            else 
            { //Yellow zone
                float dist =  (k * dx - gh / 2 - dy); // signed distance to yellow zone
                if(dist > 0) { isoY++;}
            }
        }

        // convert back to map tiles
        Point result = new Point(Math.Max(0, Math.Min(Width - 1, isoX)), Math.Max(0, Math.Min(Height - 1, isoY)));
        return result;
    }

    public static TileMap RemapTiles(TileMap map, byte [] mapping)
    {
        // The new map keeps the default TileW and TileH instead of copying the source's values.
        var remap = new TileMap(map.Width, map.Height);
        for (int y = 0; y < map.Height; y++)
        {
            for (int x = 0; x < map.Width; x++)
            {
                // Every tile value must be a valid index into mapping. The source map is left
                // unchanged.
                remap[x, y] = mapping[map[x,y]];
            }
        }
        return remap;
    }

}
