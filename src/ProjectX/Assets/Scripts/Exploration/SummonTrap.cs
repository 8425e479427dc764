/*
 * Trap that summons a group of monsters beside itself when sprung. Start sets Level one above the
 * dungeon's level and applies the material for the current state. SpringTrap first looks for a
 * free open neighbouring cell, adding the trap's own cell after a failed disarm. If none is free,
 * it falls back to empty neighbours and neighbours of neighbours. It then spawns 2 to 4 monsters
 * with levels around Level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SummonTrap : Trap
{
    public Material ActiveMaterial;
    public Material InactiveMaterial;

    // Use this for initialization
    protected new void Start()
    {
        base.Start();

        Dungeon d = FindDungeon();
        // For example, a dungeon at level 3 gives this trap level 4, and monster levels are drawn
        // around that.
        Level = d.Level + 1;

        // Applies the materials for whatever Sprung and Disarmed hold once base.Start has run.
        SetState(Sprung, Disarmed);
    }

    protected override void SetState(bool sprung, bool disarmed)
    {
        base.SetState(sprung, disarmed);
        if (Sprung || Disarmed)
        {
            // Only direct children are recoloured, and children without a renderer are skipped.
            foreach (Transform t in transform)
            {
                if (null != t.renderer)
                {
                    t.renderer.material = InactiveMaterial;
                }
            }
        }
        else
        {
            foreach (Transform t in transform)
            {
                if (null != t.renderer)
                {
                    t.renderer.material = ActiveMaterial;
                }
            }
        }
    }

    protected override void SpringTrap(Party party, bool disarmFailure)
    {
        Dungeon d = FindDungeon();
        List<Point> positions = new List<Point>();

        Point floorPosition = Dungeon.Instance.WorldToFloor(m_gridTransform.Position);
        // The floor map's rows run opposite to the grid's Y, so the row is flipped. With Height
        // 10, floor row 2 becomes map row 7; the same flip converts candidates back below.
        Point cell = new Point(floorPosition.X, d.Height - 1 - floorPosition.Y);
        Debug.Log("SUMMON At : " + cell + " (" + m_gridTransform.Position + ")");
        int floor = Dungeon.Instance.GetFloorIndex(m_gridTransform.Position);
        int tower = Dungeon.Instance.GetTowerIndex(m_gridTransform.Position);
        DungeonGenerator.Map m = d.GetFloor(m_gridTransform.Position);
        List<Point> neighbours = m.OpenNeighbours(cell);
        if (disarmFailure)
            neighbours.Add(cell);
        foreach (Point o in neighbours)
        {
            Point test = Dungeon.Instance.FloorToWorld(tower, floor, new Point(o.X, d.Height - 1 - o.Y));
            Debug.Log("SUMMON Neighbour: " + test);
            List<GameObject> items = m_grid.FindObjects(test);
            // A cell qualifies if it is empty or holds only this trap.
            if (items.Count == 0 || (items.Count == 1 && items[0] == gameObject))
            {
                positions.Add(test);
                Debug.Log("SUMMON Potential: " + test);
            }
        }

        // Fallback: this ring accepts only completely empty cells and skips the trap's own
        // position.
        if (positions.Count == 0)
        {
            neighbours = m.Neighbours(cell);
            foreach (Point o in neighbours)
            {
                Point test = Dungeon.Instance.FloorToWorld(tower, floor, new Point(o.X, d.Height - 1 - o.Y));
                if (m_grid.FindObjects(test).Count == 0)
                {
                    positions.Add(test);
                }
            }
            foreach (Point neighbour in neighbours)
            {
                List<Point> neighbours2 = m.Neighbours(neighbour);
                foreach (Point o in neighbours2)
                {
                    Point test = Dungeon.Instance.FloorToWorld(tower, floor, new Point(o.X, d.Height - 1 - o.Y));
                    if (test != m_gridTransform.Position && m_grid.FindObjects(test).Count == 0)
                    {
                        positions.Add(test);
                    }
                }
            }
        }
        Debug.Log("SUMMON Potential: " + positions.Count);

        // If no free cell is in reach, the trap returns without spawning, playing its sound or
        // logging a message.
        if (positions.Count == 0)
            return;

        Point point = RandomEx.FromArray(positions);
        // The chosen grid point's X and Y become world x and z.
        Vector3 placePosition = new Vector3(point.X, 0, point.Y);
        Debug.Log("SUMMON Position: " + placePosition + " (" + point + ")");
        // The integer Random.Range excludes its upper bound, so the group has 2 to 4 monsters.
        int nMon = UnityEngine.Random.Range(2, 5);
        List<int> monsters = new List<int>();
        int lowMon = Mathf.Max(1, Level - 2);
        int highMon = Level + 1;
        for (int i = 0; i < nMon; i++)
        {
            // highMon + 1 makes Level+1 reachable. Level 4 gives levels 2..5; Level 2 gives 1..3
            // because lowMon never drops below 1.
            monsters.Add(UnityEngine.Random.Range(lowMon, highMon + 1));
        }
        Debug.Log("SUMMON : " + monsters.Count + " monsters");
        d.SpawnMonsterGroup(placePosition, monsters);
        audio.PlayOneShot(SoundSprung);
        MessageLog.AddMessage("Trap Sprung, Monsters!", Color.red);
    }
}
