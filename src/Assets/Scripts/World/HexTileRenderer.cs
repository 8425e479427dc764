using UnityEngine;

public class HexTileRenderer : MonoBehaviour
{
    public TextureAtlas TileSet;
    public Vector2 View;
    public float Magnification = 1.0f;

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
        Vector2 world = View + (1f / Magnification) * (screenPos - s_screenCenter);
        return Game.World.Terrain.WorldToTile(new Point(Mathf.FloorToInt(world.x), Mathf.FloorToInt(world.y)));
    }

    public void DrawTile(int x, int y, int frame)
    {
        TextureAtlasEntry entry = TileSet.Entries[frame];
        Vector2 pos = s_screenCenter + Magnification * (TileToWorld(x, y) - View);
        GUI.DrawTextureWithTexCoords(new Rect(pos.x, pos.y, entry.Rect.width * Magnification, entry.Rect.height * Magnification), TileSet.Texture, entry.UvRect);
    }
}
