/*
 * Draws the world map with IMGUI and converts between tile, world pixel and screen coordinates.
 * View is the world point shown at a fixed screen centre, and Magnification scales world pixels to
 * screen pixels. ScreenToTilePoint inverts DrawTile's mapping, and OnGUI applies it to the screen
 * corners so that only tiles near the view are drawn.
 */
using UnityEngine;

public class HexTileRenderer : MonoBehaviour
{
    public TextureAtlas TileSet;
    public Vector2 View;
    public float Magnification = 1.0f;

    /// <summary>
    /// Fixed, not taken from the current Screen size.
    /// </summary>
    private static readonly Vector2 s_screenCenter = new Vector2(160f, 120f);

    public Vector2 TileToWorld(int x, int y)
    {
        Point p = Game.World.Terrain.TileToWorld(x, y);
        return new Vector2(p.X, p.Y);
    }

    public Vector2 TileToWorld(Point p)
    {
        return TileToWorld(p.X, p.Y);
    }

    public Vector2 TileCenterToWorld(Point p)
    {
        Point c = Game.World.Terrain.TileCenterToWorld(p);
        return new Vector2(c.X, c.Y);
    }

    public Point ScreenToTilePoint(Vector2 screenPos)
    {
        // With View (500,300) and Magnification 2, screen point (200,120) gives world 500 + 0.5 *
        // 40 = 520 and 300. That position is floored and handed to the terrain for its tile.
        Vector2 world = View + (1f / Magnification) * (screenPos - s_screenCenter);
        return Game.World.Terrain.WorldToTile(new Point(Mathf.FloorToInt(world.x), Mathf.FloorToInt(world.y)));
    }

    public void DrawTile(int x, int y, int frame)
    {
        DrawTile(x, y, TileSet.Entries[frame]);
    }

    void DrawTile(int x, int y, TextureAtlasEntry entry)
    {
        // Inverse of ScreenToTilePoint: world x 520 with View x 500 and Magnification 2 lands at
        // screen x 160 + 2 * 20 = 200.
        Vector2 pos = s_screenCenter + Magnification * (TileToWorld(x, y) - View);
        // The image keeps the atlas entry's size, scaled by Magnification.
        GUI.DrawTextureWithTexCoords(new Rect(pos.x, pos.y, entry.Rect.width * Magnification, entry.Rect.height * Magnification), TileSet.Texture, entry.UvRect);
    }

    // The map as the world camera shows it, behind the world screen's buttons: the tiles in view (shrouded ones dimmed,
    // hidden ones and clouds left out), then the objects on seen tiles, then the parties (by boat on water).
    void OnGUI()
    {
        World world = Game.World;
        if (world == null || world.Tiles == null || Game.CurrentMode != GameMode.World)
            return;

        // Higher depth draws behind, so these tiles sit under GUI with lower depth.
        GUI.depth = 10;
        Point topLeft = ScreenToTilePoint(new Vector2(0f, 0f));
        Point bottomRight = ScreenToTilePoint(new Vector2(Screen.width, Screen.height));
        // The corner range is widened by two rows above and one row or column on the other sides,
        // then clamped to the map.
        for (int y = Mathf.Max(0, topLeft.Y - 2); y <= Mathf.Min(world.Height - 1, bottomRight.Y + 1); ++y)
        {
            for (int x = Mathf.Max(0, topLeft.X - 1); x <= Mathf.Min(world.Width - 1, bottomRight.X + 1); ++x)
            {
                Point p = new Point(x, y);
                if (world.Tiles[p] == 255 || !world.IsTileVisible(p))
                    continue;
                // TileState is stored row by row, with index x + Width * y.
                GUI.color = world.TileState[x + world.Width * y] == (byte)WorldTileState.Shrouded ? Color.gray : Color.white;
                DrawTile(x, y, world.Tiles[p]);
            }
        }
        // Resets the tint so the objects and parties are not drawn gray.
        GUI.color = Color.white;

        foreach (WorldObject wo in world.Objects)
        {
            if (world.IsTileVisible(wo.Position))
                wo.Draw(this);
        }
        foreach (WorldParty wp in world.Parties)
        {
            DrawTile(wp.Position.X, wp.Position.Y, world.Terrain[wp.Position] == (byte)TerrainType.Water ? wp.BoatIcon : wp.Icon);
        }
    }
}
