/*
 * Draws a square minimap of Radius cells each way around the party, showing only cells marked in
 * the dungeon grid's visibility array, and optionally wandering monsters in red. EndTurn, which
 * Start also runs, marks the 3 × 3 cells around the party as explored. A jammer in range replaces
 * the map with a message. Awake needs Dungeon.Instance and its BlockGridManager to exist already.
 */
using System.Linq;
using UnityEngine;

public class MapUI : MonoBehaviour
{
    public GridTransform PlayerTransform;
    public bool ShowMonsters;
    public int Radius = 7;
    public float CellSize = 8;

    BlockGridManager m_grid;

    void Awake()
    {
        // Any inspector value is replaced by this object's own GridTransform.
        PlayerTransform = GetComponent<GridTransform>();
        m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();
    }

    void Start()
    {
        EndTurn();
    }

    int Index(Point p)
    {
        // Returns -1 for any cell left or right of the grid, above its top or past the array's
        // end. With width 10, point (3, 2) gives index 23.
        return p.X >= 0 && p.X < m_grid.Width && p.Y >= 0 && p.Y * m_grid.Width + p.X < m_grid.Visibility.Length ? p.Y * m_grid.Width + p.X : -1;
    }

    // Marks the cells around this party as explored.
    void EndTurn()
    {
        Point p = GetComponent<GridTransform>().Position;
        // i from 0 to 8 gives offsets i % 3 − 1 and i / 3 − 1, each in −1..1: i 0 is (−1, −1), i 4
        // is the party's own cell, and i 8 is (1, 1).
        for (int i = 0; i < 9; ++i)
        {
            int index = Index(p + new Point(i % 3 - 1, i / 3 - 1));
            if (index >= 0)
            {
                m_grid.Visibility[index] = true;
            }
        }
    }

    bool IsJammed()
    {
        // Null jammers are skipped; a jammer blocks the map when the length of the offset to the
        // party is within its Range.
        return Dungeon.Instance.Jammers.Any(j => j != null && (j.GetComponent<GridTransform>().Position - PlayerTransform.Position).GetLength() <= j.Range);
    }

    void DrawCell(Rect area, Point offset, Color color)
    {
        GUI.color = color;
        // Y is flipped so higher grid Y draws nearer the top. Each cell is drawn one pixel short
        // to leave a gap. With Radius 7 and CellSize 8, offset (0, 0) lands 56 pixels from the
        // area's top-left corner.
        GUI.DrawTexture(new Rect(area.x + (offset.X + Radius) * CellSize, area.y + (Radius - offset.Y) * CellSize, CellSize - 1, CellSize - 1), GameUI.White);
    }

    void OnGUI()
    {
        GameUI.Setup();
        // The square side is (2 × Radius + 1) × CellSize, which is 120 pixels with the defaults.
        Rect area = GameUI.CenterRect((Radius * 2 + 1) * CellSize, (Radius * 2 + 1) * CellSize);
        GUI.Box(area, string.Empty);
        if (IsJammed())
        {
            GameUI.CenteredLabel(area.x + area.width / 2, area.y + area.height / 2, "The map is jammed");
            return;
        }
        for (int y = -Radius; y <= Radius; ++y)
        {
            for (int x = -Radius; x <= Radius; ++x)
            {
                int index = Index(PlayerTransform.Position + new Point(x, y));
                if (index >= 0 && m_grid.Visibility[index])
                {
                    DrawCell(area, new Point(x, y), x == 0 && y == 0 ? Color.green : Color.gray);
                }
            }
        }
        if (ShowMonsters)
        {
            // Only creature-layer objects with MonsterWander are drawn, and they are drawn even on
            // cells not yet explored.
            foreach (GameObject monster in m_grid.AllObjectInLayer(1 << (int)GameManager.Layers.Creature).Where(m => m.GetComponent<MonsterWander>() != null))
            {
                Point offset = monster.GetComponent<GridTransform>().Position - PlayerTransform.Position;
                if (Mathf.Abs(offset.X) <= Radius && Mathf.Abs(offset.Y) <= Radius)
                {
                    DrawCell(area, offset, Color.red);
                }
            }
        }
        // The color is reset so later GUI drawing this frame is not tinted.
        GUI.color = Color.white;
    }
}
