/*
 * Builds a dungeon of several towers, each with stacked floors, from seeded map generation, and
 * saves it to XML and loads it back. It also switches floors on and off during play. Every floor
 * sits in one world grid: towers step along x by Width+1 and floors along z by Height+1, and map Y
 * is flipped into world z as Height-1-y. BuildDungeon fills the floor, transform and stair lists
 * that the lookup, locking and activation methods read afterwards, so those methods need a prior
 * BuildDungeon or LoadDungeon. OnDrawGizmos draws debug views of each floor's MapGraph over the
 * same layout.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Linq;
using UnityEngine;
using System.Xml;

using DungeonGenerator;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Scene component that owns every generated tower and floor as child objects; Awake publishes it
/// through the static Instance, which CreateTombstone and other classes read.
/// </summary>
public class Dungeon : MonoBehaviour
{

    /// <summary>
    /// Supplies the prefabs, the generation settings (used when SettingsFromStyle is true), the
    /// monster set, the music and the fog values for every floor built here.
    /// </summary>
    public DungeonStyle Style;
    /// <summary>
    /// Instantiated once per SpawnPlayer call; each copy is parented under this object and appended
    /// to m_players.
    /// </summary>
    public Transform PlayerSpawner;
    public Transform MonsterParty;
    /// <summary>
    /// Used for boss groups both when generating and when loading a group whose saved type equals
    /// the boss roaming group type; MonsterParty is used for every other group.
    /// </summary>
    public Transform BossMonsterParty;
    /// <summary>
    /// The three chest templates are indexed by treasure quality 0, 1 and 2 in
    /// GenerateDynamicDungeon, and they are the fallback prefabs for the saved names
    /// TreasureChestSm, TreasureChestMd and TreasureChestLg when loading.
    /// </summary>
    public Transform TreasureSmall;
    public Transform TreasureMedium;
    public Transform TreasureLarge;
    public Transform TombstoneTemplate;

    // A list of floor maps per floor in this dungeon
    List<Map> m_floors;

    // A list of transforms for the transforms we add to the scene
    // One transform per floor
    List<Transform> m_floorTransforms;

    // Configuration for dungeon generation.
    public int Width = 16;
    /// <summary>
    /// Width and Height are the size of one floor in cells; the full grid adds one separator cell
    /// between neighbouring towers and floors. BuildDungeon overwrites them from the style ranges
    /// when SettingsFromStyle is set, and LoadDungeon overwrites them from the file.
    /// </summary>
    public int Height = 16;
    /// <summary>
    /// Floors per tower; every per-floor list here is indexed as tower * NumFloors + floor, so this
    /// value must not change between building and querying.
    /// </summary>
    public int NumFloors = 1;
    public int NumTowers = 1;

    // Random seed, and other generation settings
    public int Seed;
    /// <summary>
    /// Base level used for the monster level mix in GenerateMonsters, for boss levels, and (plus
    /// one) for treasure selection.
    /// </summary>
    public int Level;

    // Offset into our game world where we are
    public Point WorldPosition;

    /// <summary>
    /// When true, BuildDungeon draws Width, Height and NumFloors from the style's ranges and
    /// CreateDungeon takes the tower count from the style instead of NumTowers.
    /// </summary>
    public bool SettingsFromStyle = true;
    /// <summary>
    /// Read only by BuildDungeon; LoadDungeon always calls SetActiveFloors.
    /// </summary>
    public bool ActivateFloors = true;

    // These are gizmo flags
    public bool ShowPaths;
    public bool ShowGraph;
    public bool ShowCells;
    public bool ShowCaps;
    public bool ShowCorners;
    public bool ShowCollapse;
    public bool ShowCollapsePoints;
    public bool ShowCuttableDoors;
    public bool ShowBridges;
    public bool ShowLocks;
    public bool ShowJumps;
    public Vector3[] GizmoDirectionOffsets;

    /// <summary>
    /// Set in Awake, so when several Dungeon components wake, the last one to run holds the
    /// reference.
    /// </summary>
    public static Dungeon Instance { get; private set; }

    /// <summary>
    /// Players in spawn order; LoadDungeon relies on this order by indexing the list with the tower
    /// number right after spawning.
    /// </summary>
    List<Transform> m_players;
    /// <summary>
    /// Exit staircases in creation order: all of tower 0's floors first, then tower 1's, and so on.
    /// The stair pairing loop and LockStairs index into it by position.
    /// </summary>
    List<Transform> m_stairsUp;
    /// <summary>
    /// Entrance staircases of floors above the first, also in creation order; a shared boss floor
    /// adds its entrances only once, under tower 0.
    /// </summary>
    List<Transform> m_stairsDown;
    /// <summary>
    /// For each entry of m_stairsUp at the same position, the index of its partner in m_stairsDown;
    /// LockStairs reads it to lock both ends of a stair link with one trigger.
    /// </summary>
    List<int> m_stairPairs;
    /// <summary>
    /// MapJammer components found on misc parts during generation; reset to a new list on every
    /// build or load and nulled by DestroyDungeon.
    /// </summary>
    public List<MapJammer> Jammers;

    void Awake()
    {
        Instance = this;
    }

    public List<Transform> Players
    {
        get { return m_players; }
    }

    /// <summary>
    /// Places a collapsed node at the average of its cells, raised more for larger nodes so
    /// overlapping gizmos separate. Requires at least one point, since Points[0] is read
    /// unconditionally.
    /// </summary>
    Vector3 GetCollapsedNodePosition(MapGraph.MapNode node)
    {
        Point centroid = node.Points[0];
        for (int i = 1; i < node.Points.Count; ++i)
        {
            centroid += node.Points[i];
        }

        // Example with Height 16 and points (2,3) and (4,5): sum (6,8), so x = 3, y = 0.5 + 0.2 +
        // 1 = 1.7 and z = 16 - 1 - 4 = 11.
        return new Vector3(((float)centroid.X) / node.Points.Count, 0.5f + node.Points.Count * 0.1f + 1, Height - 1 - ((float)centroid.Y) / node.Points.Count);
    }

    /// <summary>
    /// Same centroid as GetCollapsedNodePosition but with half the height rise per point, so the
    /// same two points give y = 1.6 instead of 1.7.
    /// </summary>
    Vector3 GetNodePosition(MapGraph.MapNode node)
    {
        Point centroid = node.Points[0];
        for (int i = 1; i < node.Points.Count; ++i)
        {
            centroid += node.Points[i];
        }

        return new Vector3(((float)centroid.X)/node.Points.Count, 0.5f+node.Points.Count*0.05f + 1, Height - 1 - ((float)centroid.Y)/node.Points.Count);
    }
    
    /// <summary>
    /// Draws every node in the list as a coloured sphere with lines to its edges, for the floor
    /// that holds this map. Door nodes get a larger sphere, and nodes still in OpenNodes are drawn
    /// at half size.
    /// </summary>
    void DrawGraphNodes(Map map, List<MapGraph.MapNode> nodes)
    {
        // IndexOf returns the first match, so a boss map shared by several towers is always drawn
        // at tower 0's offset; the offset is decoded from the list index as (index / NumFloors,
        // index % NumFloors).
        int index = m_floors.IndexOf(map);
        Vector3 floorOffset = GetFloorOffset(index / NumFloors, index % NumFloors);
        foreach (var node in nodes)
        {
            {
                Vector3 nodePos = GetNodePosition(node);

                float size = 0.25f;

                switch (node.Type)
                {
                    case MapGraph.MapNodeType.Start:
                        Gizmos.color = Color.green;
                        break;
                    case MapGraph.MapNodeType.End:
                        Gizmos.color = Color.cyan;
                        break;
                    case MapGraph.MapNodeType.Door:
                        Gizmos.color = Color.red;
                        size = 0.5f;
                        break;
                    case MapGraph.MapNodeType.Room:
                        Gizmos.color = Color.blue;
                        break;
                    default:
                        Gizmos.color = Color.white;
                        break;
                }
                // Example: an open door node is drawn at 0.5 * 0.5 = 0.25 and an open room node at
                // 0.125.
                if (map.Graph.OpenNodes.Contains(node))
                {
                    size = size * 0.5f;
                }
                Gizmos.DrawWireSphere(nodePos + floorOffset, size);

                float offset = 0;
                foreach (var edge in node.Edges)
                {
                    Vector3 otherPos = GetNodePosition(edge);
                    Gizmos.DrawLine(nodePos + floorOffset, otherPos + floorOffset);
                    offset += 0.1f;
                }

                // Draw the open node we are currently working on
                var openNode = map.Graph.OpenNodes.LastOrDefault();
                if (openNode != null)
                {
                    Vector3 pos = new Vector3(openNode.Position.X, 0.5f, Height - 1 - openNode.Position.Y) + floorOffset;
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawWireSphere(pos, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Depth-first walk from one node, drawing each reachable node once. The visited dictionary is
    /// shared across the recursion, and passing null starts a fresh walk.
    /// </summary>
    void DrawGraph(Map map, MapGraph.MapNode node, Dictionary<MapGraph.MapNode, bool> visited)
    {
        if (visited == null)
            visited = new Dictionary<MapGraph.MapNode, bool>();

        int index = m_floors.IndexOf(map);
        Vector3 floorOffset = GetFloorOffset(index / NumFloors, index % NumFloors);
        Vector3 nodePos = GetNodePosition(node);

        // Marking the node before recursing into neighbours stops cycles in the graph from
        // recursing forever; recursion depth grows with the longest unvisited path.
        visited[node] = true;
        {
            const float size = 0.25f;

            switch (node.Type)
            {
                case MapGraph.MapNodeType.Start: 
                    Gizmos.color = Color.green;
                    break;
                case MapGraph.MapNodeType.End:
                    Gizmos.color = Color.cyan;
                    break;
                case MapGraph.MapNodeType.Door:
                    Gizmos.color = Color.red;
                    break;
                case MapGraph.MapNodeType.Room:
                    Gizmos.color = Color.blue;
                    break;
                default:
                    Gizmos.color = Color.white;
                    break;
            }

            Gizmos.DrawWireSphere(nodePos + floorOffset, size);

            float offset = 0;
            foreach (var edge in node.Edges)
            {
                Vector3 otherPos = GetNodePosition(edge);
                Gizmos.DrawLine(nodePos + floorOffset, otherPos + floorOffset);
                offset += 0.1f;
            }

            // Draw the open node we are currently working on
            var openNode = map.Graph.OpenNodes.LastOrDefault();
            // The last entry of OpenNodes is highlighted in yellow, and the graph's current node
            // in magenta just below; a node that is both gets both spheres.
            if (node == openNode)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(nodePos + floorOffset, 0.5f);
            }
            if (node == map.Graph.m_currentNode)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawWireSphere(nodePos + floorOffset, 0.5f);
            }

        }

        // Draw outward
        foreach (var neighbour in node.Edges)
        {
            if (!visited.ContainsKey(neighbour))
            {
                DrawGraph(map, neighbour, visited);
            }
        }
    }

    /// <summary>
    /// Draws spokes from a collapsed node's raised centroid down to each of its cells at height
    /// 0.5. End nodes have no case here, so they fall into the white default.
    /// </summary>
    void DrawCollapsedNodePoint(MapGraph.MapNode node, Vector3 floorOffset)
    {
        Color color = Color.white;
        switch (node.Type)
        {
            case MapGraph.MapNodeType.Start:
                color = Color.green;
                break;
            case MapGraph.MapNodeType.Door:
                color = Color.red;
                break;
            case MapGraph.MapNodeType.Room:
                color = Color.blue;
                break;
            default:
                color = Color.white;
                break;
        }

        Gizmos.color = color;
        Vector3 centroid = GetCollapsedNodePosition(node);
        foreach (Point point in node.Points)
        {
            Vector3 pos = new Vector3(point.X, 0.5f, Height - 1 - point.Y);
            Gizmos.DrawLine(centroid + floorOffset, pos + floorOffset);
        }         
    }

    /// <summary>
    /// Draws a cyan sphere on every Switch under this object and a line to each MovingDoor and
    /// Staircase whose TriggerId matches, linking keys to what they open.
    /// </summary>
    void DrawLockKey()
    {
        Switch[] switches = gameObject.GetComponentsInChildren<Switch>(); 
        MovingDoor[] doors = gameObject.GetComponentsInChildren<MovingDoor>();
        Staircase[] stairs = gameObject.GetComponentsInChildren<Staircase>();

        foreach (Switch sw in switches)
        {
            // Reset per switch, because the staircase loop below leaves the gizmo colour magenta.
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(sw.transform.position, 0.25f);

            int trigger = sw.TriggerId;
            foreach (MovingDoor door in doors)
            {
                if (door.TriggerId == trigger)
                {
                    Gizmos.DrawLine(sw.transform.position, door.transform.position);
                }
            }
            foreach (Staircase stair in stairs)
            {
                Gizmos.color = Color.magenta;
                if (stair.TriggerId == trigger)
                {
                    Gizmos.DrawLine(sw.transform.position, stair.transform.position);
                }
            }
        }
    }

    /// <summary>
    /// Draws each staircase's jump from its own position to its Destination. A destination with
    /// larger z lies on a later floor row, so it counts as going up.
    /// </summary>
    void DrawJumps()
    {
        Staircase[] stairs = gameObject.GetComponentsInChildren<Staircase>();

        foreach (Staircase stair in stairs)
        {
            bool up = stair.Destination.z > stair.transform.position.z;
            // Up and down jumps use different heights (0.5 and 1.0) so the two mirrored links of a
            // stair pair draw as separate lines.
            Vector3 yOffset = up ? new Vector3(0, 0.5f, 0) : new Vector3(0, 1.0f, 0);
            Gizmos.color = up ? Color.green : Color.red;
            Gizmos.DrawWireSphere(yOffset + stair.transform.position, 0.25f);
            Gizmos.DrawWireSphere(yOffset + stair.Destination, 0.25f);
            Gizmos.DrawLine(yOffset + stair.transform.position, yOffset + stair.Destination);
        }
    }

    /// <summary>
    /// Each Show flag adds one debug layer. Every layer is skipped while m_floors is null, which
    /// holds before the first build and after DestroyDungeon.
    /// </summary>
    void OnDrawGizmos()
    {
        if (ShowGraph && m_floors != null)
        {
            foreach (var map in m_floors)
            {
                if (map.Graph == null)
                    continue;

                // Draw the basic graph
                DrawGraphNodes(map, map.Graph.Nodes);
            }
        }

        if (ShowCollapse && m_floors != null)
        {
            // Draw the basic graph
            foreach (var map in m_floors)
            {
                if (map.Graph == null)
                    continue;

                // Walks from the first collapsed node, or from the node currently being collapsed
                // while CollapsedNodes is still empty.
                MapGraph.MapNode start = map.Graph.CollapsedNodes.Count > 0 ? map.Graph.CollapsedNodes[0] : map.Graph.m_currentNode;
                if (start != null)
                {
                    DrawGraph(map, start, null);
                }
            }
        }

        if (ShowCollapsePoints && m_floors != null)
        {
            // Draw the basic graph
            foreach (var map in m_floors)
            {
                int index = m_floors.IndexOf(map);
                Vector3 floorOffset = GetFloorOffset(index / NumFloors, index % NumFloors);
                if (map.Graph == null)
                    continue;

                {
                    foreach (MapGraph.MapNode node in map.Graph.CollapsedNodes)
                    {
                        DrawCollapsedNodePoint(node, floorOffset);
                    }


                    if (map.Graph.m_currentNode != null)
                        DrawCollapsedNodePoint(map.Graph.m_currentNode, floorOffset);
                }
            }
        }

        if (ShowLocks && m_floors != null)
        {
           DrawLockKey();
        }

        if (ShowJumps && m_floors != null)
        {
            DrawJumps();
        }

        if (ShowBridges && m_floors != null)
        {
            foreach (var map in m_floors)
            {
                if (map.Graph == null)
                    continue;

                int index = m_floors.IndexOf(map);
                Vector3 floorOffset = GetFloorOffset(index / NumFloors, index % NumFloors); 
                // Nodes returned by FindBridges get small magenta spheres; the edges in
                // m_allBridges are drawn as raised magenta lines between their two endpoint
                // positions.
                var bridges = map.Graph.FindBridges();
                foreach (var node in bridges)
                {
                    Vector3 nodePos = GetNodePosition(node);
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireSphere(nodePos + new Vector3(0, 0.5f, 0) + floorOffset, 0.1f);
                }
                foreach (var edge in map.Graph.m_allBridges)
                {
                    Vector3 n0 = GetNodePosition(edge.u);
                    Vector3 n1 = GetNodePosition(edge.v);
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawLine(n0 + new Vector3(0, 0.5f, 0) + floorOffset, n1 + new Vector3(0, 0.5f, 0) + floorOffset);
                }

            }
        }

        // Marks doors that duplicate another door between the same two collapsed nodes, using the
        // same grouping as RemoveExtraDoors but only drawing the result.
        if (ShowCuttableDoors && m_floors != null)
        {
            foreach (Map map in m_floors)
            {
                if (map.Graph == null)
                    continue;

                int index = m_floors.IndexOf(map);
                Vector3 floorOffset = GetFloorOffset(index / NumFloors, index % NumFloors);

                foreach (var node in map.Graph.CollapsedNodes)
                {
                    IEnumerable<MapGraph.MapNode> doorsOnThisCell = node.Edges.Where(e => e.Type == MapGraph.MapNodeType.Door);
                    if (doorsOnThisCell.Count() > 1)
                    {
                        // Group by the other side
                        Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>> byOtherSide = new Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>>();
                        foreach (var door in doorsOnThisCell)
                        {
                            if (door.Edges.Count > 1)
                            {
                                // A door node's first two edges are its two sides; whichever is
                                // not the current node is the room on the other side, and doors
                                // with fewer than two edges are ignored.
                                MapGraph.MapNode otherSide = door.Edges[0] != node ? door.Edges[0] : door.Edges[1];
                                if (!byOtherSide.ContainsKey(otherSide))
                                    byOtherSide[otherSide] = new List<MapGraph.MapNode>();

                                byOtherSide[otherSide].Add(door);
                            }
                        }
                        foreach (var list in byOtherSide.Values)
                        {
                            if (list.Count > 1)
                            {
                                foreach (var door in list)
                                {
                                    Vector3 startPos = GetNodePosition(door);
                                    Gizmos.color = Color.magenta;
                                    Gizmos.DrawWireSphere(startPos + new Vector3(0, 0.5f, 0) + floorOffset, 0.1f);
                                }
                                // Draw the loop
                                Vector3 prevPos = GetNodePosition(list[0]);
                                for (int i = 1; i < list.Count; ++i)
                                {
                                    Vector3 pos = GetNodePosition(list[i]);
                                    Gizmos.color = Color.magenta;
                                    // Debug.DrawLine draws through the debug renderer, not through
                                    // Gizmos, so the Gizmos colour set just above does not apply
                                    // to these lines.
                                    Debug.DrawLine(prevPos + new Vector3(0, 0.5f, 0) + floorOffset, pos + new Vector3(0, 0.5f, 0) + floorOffset);
                                    prevPos = pos;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaves at most one door between any two collapsed nodes. Surplus doors are removed from the
    /// graph, and the walls they cut are restored in the cell map. Requires map.Graph to be
    /// non-null.
    /// </summary>
    public void RemoveExtraDoors(Map map)
    {
        for (int i = 0; i < map.Graph.CollapsedNodes.Count; ++i)
        {
            var node = map.Graph.CollapsedNodes[i];
            IEnumerable<MapGraph.MapNode> doorsOnThisCell = node.Edges.Where(e => e.Type == MapGraph.MapNodeType.Door);
            // Only cells with two or more door edges can share a pair of doors with the same
            // neighbour.
            if (doorsOnThisCell.Count() > 1)
            {
                // Group by the other side
                Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>> byOtherSide = new Dictionary<MapGraph.MapNode, List<MapGraph.MapNode>>();
                foreach (var door in doorsOnThisCell)
                {
                    // Doors are grouped by the node on their far side; a group of two or more
                    // means parallel doors into the same room.
                    if (door.Edges.Count > 1)
                    {
                        MapGraph.MapNode otherSide = door.Edges[0] != node ? door.Edges[0] : door.Edges[1];
                        if (!byOtherSide.ContainsKey(otherSide))
                            byOtherSide[otherSide] = new List<MapGraph.MapNode>();
                        byOtherSide[otherSide].Add(door);
                    }
                }
                foreach (var list in byOtherSide.Values)
                {
                    // Removes doors from the group until one is left; the survivor is whichever
                    // entry FromArray never returns.
                    while (list.Count > 1)
                    {
                        MapGraph.MapNode ndoor = list.FromArray();
                        list.Remove(ndoor);

                        // A door node's first two points are the cells on each side of it; the
                        // wall is restored on both cells, facing each other.
                        Point p0 = ndoor.Points[0];
                        Point p1 = ndoor.Points[1];
                        Direction d = Map.GetDirection(p0, p1);
                        Direction opp = Map.GetOppositeDirection(d);
                        // Set walls back up
                        map[p0].ClearDoor(d);
                        map[p1].ClearDoor(opp);
                        // Unlinks the door from both of its neighbours so no graph walk reaches it
                        // again.
                        ndoor.Edges[0].Edges.Remove(ndoor);
                        ndoor.Edges[1].Edges.Remove(ndoor);
                        int index = map.Graph.CollapsedNodes.IndexOf(ndoor);
                        map.Graph.CollapsedNodes.Remove(ndoor);

                        // Removing an entry at or before position i shifts the current cell down
                        // one slot. Example: with i = 5 and the door at 3, i becomes 4 and the
                        // loop's ++i lands on the element that was at 6.
                        if (index >= 0 && index <= i)
                            i--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts the style's music whenever the game is in Adventure mode; other modes leave the music
    /// unchanged.
    /// </summary>
    void GameModeChanged()
    {
        if (Game.CurrentMode == GameMode.Adventure)
        {
            FlowController.Instance.PlayMusic(Style.Music);
        }
    }

    /// <summary>
    /// Removes every generated child object and drops all generation state, so lookups and gizmos
    /// see no dungeon until the next build or load.
    /// </summary>
    [ContextMenu("Destroy Dungeon")]
    public void DestroyDungeon()
    {
        // Kill off all children
        while (transform.GetChildCount() > 0)
        {
            // Always takes child 0, relying on DestroyImmediate detaching it at once; a deferred
            // Destroy would leave the child count unchanged and the loop would not end.
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

        Jammers = null;
        m_players = null;
        m_floors = null;
        m_floorTransforms = null;
        m_stairsUp = null;
        m_stairsDown = null;
        m_stairPairs = null;
    }

    [UnityEngine.ContextMenu("Randomize")]
    void NewSeed()
    {
        // Range with integers excludes the upper bound, so the seed falls in 0 to int.MaxValue -
        // 1.
        Seed = Random.Range(0, int.MaxValue);
    }

    /// <summary>
    /// World offset of a floor's origin in the shared grid. Example with Width 16 and Height 16:
    /// tower 2, floor 1 gives (34, 0, 17).
    /// </summary>
    Vector3 GetFloorOffset(int tower, int floor)
    {
        return new Vector3(tower * (Width + 1), 0, floor * (Height + 1));
    }

    public int GetFloorIndex(Vector3 pos)
    {
        // Rounds z up before dividing by the row stride. Example with Height 16: z = 20.3 becomes
        // 21, and 21 / 17 = 1.
        return Mathf.CeilToInt(pos.z) / (Height + 1);
    }

    public int GetFloorIndex(Point pos)
    {
        // Integer division by the row stride. Example with Height 16: Y = 40 gives floor 2; it
        // assumes Y is non-negative.
        return pos.Y / (Height + 1);
    }

    public int GetTowerIndex(Vector3 pos)
    {
        return Mathf.CeilToInt(pos.x) / (Width + 1);
    }

    public int GetTowerIndex(Point pos)
    {
        return pos.X / (Width + 1);
    }

    public List<Map> Floors
    {
        get { return m_floors; }
    }

    /// <summary>
    /// Finds the floor map that contains a world grid point. Example with Width and Height 16 and
    /// NumFloors 3: point (40, 20) gives tower 2 and floor 1, so list index 2 * 3 + 1 = 7.
    /// </summary>
    public Map GetFloor(Point pos)
    {
        int towerIndex = GetTowerIndex(pos);
        int floorIndex = GetFloorIndex(pos);

        return m_floors[towerIndex * NumFloors + floorIndex];
    }

    public Map GetFloor(int tower, int floor)
    {
        return m_floors[tower * NumFloors + floor];
    }

    public Map GetFloor(Vector3 pos)
    {
        int towerIndex = GetTowerIndex(pos);
        int floorIndex = GetFloorIndex(pos);

        return m_floors[towerIndex*NumFloors + floorIndex];
    }

    /// <summary>
    /// Flat index into m_floors and m_floorTransforms for a world position, in the same tower-major
    /// order that BuildDungeon fills them.
    /// </summary>
    public int GetTowerFloorIndex(Vector3 pos)
    {
        int towerIndex = GetTowerIndex(pos);
        int floorIndex = GetFloorIndex(pos);
        return towerIndex * NumFloors + floorIndex;
    }

    public int GetTowerFloorIndex(Point pos)
    {
        int towerIndex = GetTowerIndex(pos);
        int floorIndex = GetFloorIndex(pos);
        return towerIndex * NumFloors + floorIndex;
    }

    /// <summary>
    /// Returns the first player whose PlayerHud is enabled. It returns null with a warning if no
    /// players exist yet, and null with an error if none is enabled.
    /// </summary>
    public Transform GetActivePlayer()
    {
        if (m_players == null)
        {
            Debug.LogWarning("NO ACTIVE PLAYER!");
            return null;
        }
        foreach (var p in m_players)
        {
            if (p.GetComponent<PlayerHud>().enabled)
            {
                return p;
            }
        }
        Debug.LogError("NO ACTIVE PLAYER!");
        return null;
    }

    [UnityEngine.ContextMenu("Create Dungeon")]
    public void CreateDungeon()
    {
        // Takes the tower count from the style or from the NumTowers field; BuildDungeon stores
        // the chosen value back into NumTowers.
        if (SettingsFromStyle)
        {
            BuildDungeon(Style.Settings.towers);
        }
        else
        {
            BuildDungeon(this.NumTowers);
        }
    }

    /// <summary>
    /// Rebuilds everything deterministically from Seed. It generates each floor map, then the
    /// floor's static geometry, dynamic objects and monsters, then pairs stairs within each tower,
    /// locks stairs across towers, locks boss doors, sets fog and wakes the floors that hold
    /// players.
    /// </summary>
    public void BuildDungeon(int numTowers)
    {
        DestroyDungeon();

        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Seeding before the size rolls makes Width, Height and NumFloors repeat for the same Seed
        // and style.
        Random.seed = Seed;

        if (SettingsFromStyle)
        {
            // The + 1 makes the style maxima reachable, since integer Range excludes its upper
            // bound.
            Width = Random.Range(Style.Settings.minWidth, Style.Settings.maxWidth+1);
            Height = Random.Range(Style.Settings.minHeight, Style.Settings.maxHeight+1);
            NumFloors = Random.Range(Style.Settings.floors, Style.Settings.maxFloors+1);
        }

        NumTowers = numTowers;

        // Towers sit side by side with a one-cell gap. Example: 3 towers of width 16 give 3 * 16 +
        // 2 = 50 cells.
        int width = NumTowers * Width + (NumTowers - 1);
        int height = NumFloors * Height + (NumFloors - 1);
        var grid = GetComponent<BlockGridManager>();
        grid.Reset(width, height);

        Debug.LogWarning(string.Format("Building Dungeon: Lv {0}, Seed {1}, Style {2}, {3}x{4}x{5}x{6}", Level, Seed, Style.name, Width, Height, NumFloors, NumTowers));

        int baseSeed = Seed;

        m_players = new List<Transform>();

        // Setup static list so we can query it during dungeon generation
        m_floors = new List<Map>();

        m_floorTransforms = new List<Transform>();
        m_stairsUp = new List<Transform>();
        m_stairsDown = new List<Transform>();
        m_stairPairs = new List<int>();

        Jammers = new List<MapJammer>();

        for (int tower = 0; tower < NumTowers; ++tower)
        {
            GameObject towerObject = new GameObject("Tower " + tower);
            Transform towerTransform = towerObject.transform;
            towerTransform.parent = transform;

            int upStart = m_stairsUp.Count;
            int downStart = m_stairsDown.Count;

            for (int floor = 0; floor < NumFloors; ++floor)
            {
                // The offset accumulates and is never reset per tower. With 3 floors, tower 0 adds
                // 0, 9113 and 18226, so tower 1 starts from Seed + 27339.
                baseSeed += floor * 9113;

                GameObject floorObject = new GameObject("Floor " + floor);
                Transform floorTransform = floorObject.transform;
                floorTransform.parent = towerTransform;
                m_floorTransforms.Add(floorTransform);

                Map map;
                bool active = true;
                // With a boss floor, the top floor of every tower is one shared map built by tower
                // 0; later towers reuse that same Map object and skip building its scene objects.
                if (floor == NumFloors - 1 && Style.Settings.bossFloor)
                {
                    if (tower == 0)
                    {
                        map = Map.GenerateBossFloor(NumTowers, 7, Style.Settings.bossType);
                    }
                    else
                    {
                        active = false;
                        // Adds the same Map instance again, so m_floors holds one entry per tower
                        // for the boss floor while IndexOf on it finds only tower 0's slot.
                        map = GetFloor(0, NumFloors-1);
                    }
                }
                else
                {
                    // Startlocation should be the exit of the floor below
                    Point startLocation = new Point(0, 0);
                    // A floor above the first starts at the Exit cell of the floor below in the
                    // same tower, so the two staircases line up.
                    if (floor > 0)
                    {
                        SpecialCell sc = m_floors[tower * NumFloors + floor - 1].SpecialCells.Find(sc1 => sc1.Type == SpecialCellType.Exit);
                        startLocation = sc.Location;
                    }

                    // forceStart is true for every floor but the first, making the map use
                    // startLocation.
                    map = GenerateMap(
                        baseSeed,
                        tower,
                        floor,
                        floor != 0,
                        startLocation);
                }

                m_floors.Add(map);

                Vector3 floorOffset = GetFloorOffset(tower, floor);

                Debug.LogWarning(string.Format("Dungeon Map " + sw.ElapsedMilliseconds));

                // Inactive copies of the shared boss floor get only empty StaticObjects,
                // DynamicObjects and Monsters children, because SaveDungeon, ActivateFloor and
                // monster lookups all expect those three children on every floor.
                if (active)
                {
                    var walls = map.GetWalls(floor);

                    // Each phase reseeds from the floor seed, so the number of random draws in one
                    // phase cannot shift the results of the next.
                    Random.seed = baseSeed + floor + floor * 41;
                    GenerateStaticDungeon(map, floorTransform, floorOffset, walls);
                    Debug.LogWarning(string.Format("Dungeon Static " + sw.ElapsedMilliseconds));
                    Random.seed = baseSeed + floor + floor * 13;
                    GenerateDynamicDungeon(floor, map, floorTransform, floorOffset, walls);
                    Debug.LogWarning(string.Format("Dungeon Dynamic " + sw.ElapsedMilliseconds));
                    Random.seed = baseSeed + floor * 37;
                    GenerateMonsters(map, floorTransform, floorOffset);
                    Debug.LogWarning(string.Format("Dungeon Monsters " + sw.ElapsedMilliseconds));
                }
                else
                {
                    GameObject dynamicObject = new GameObject("DynamicObjects");
                    dynamicObject.transform.parent = floorTransform;
                    GameObject staticObject = new GameObject("StaticObjects");
                    staticObject.transform.parent = floorTransform;
                    GameObject monstersObject = new GameObject("Monsters");
                    monstersObject.transform.parent = floorTransform;
                }
            }

            // The up staircases added by this tower's floors are paired in order with the down
            // staircases it added: the j-th exit links to the j-th entrance.
            int stairsCount = m_stairsUp.Count;

            for (int i = stairsCount - upStart, j = 0; j < i; ++j)
            {
                int upIndex = upStart + j;
                int downIndex = downStart + j;
                // For later towers, the last exit leads into the shared boss floor. Its entrance
                // stairs were recorded under tower 0, so the index is taken from there. Example:
                // NumFloors 4, tower 2 gives down index 2 + 2 = 4.
                if (tower > 0 && j == i - 1 && Style.Settings.bossFloor)
                {
                    // Stairs from above go to the boss floor;
                    int bossFloor = NumFloors - 2;
                    downIndex = bossFloor + tower;
                }
                // Recorded in the same order as m_stairsUp so that LockStairs can find the partner
                // of any up stair by its index.
                m_stairPairs.Add(downIndex);

                Staircase stairUp = m_stairsUp[upIndex].GetComponent<Staircase>();
                Staircase stairDn = m_stairsDown[downIndex].GetComponent<Staircase>();

                // Each staircase stores the other's world position as its jump destination, making
                // every link two-way.
                stairUp.Destination = stairDn.transform.position;
                stairDn.Destination = stairUp.transform.position;
            }
        }

        // Locking runs after all towers are built, because keys are placed on other towers' floors
        // and need their maps and DynamicObjects parents.
        LockStairs();
        if (Style.Settings.bossFloor)
        {
            LockBossDoors();
        }

        SetEnvironment();
        if (ActivateFloors)
        {
            SetActiveFloors();
        }
        // Reseeds from the clock so gameplay randomness after the build does not repeat with the
        // dungeon seed.
        Random.seed = (int)Time.realtimeSinceStartup;

        Debug.LogWarning(string.Format("Dungeon Time " + sw.ElapsedMilliseconds));
    }

    /// <summary>
    /// Writes the dungeon as one Dungeon element. It holds the sizes, the grid visibility as bytes,
    /// and for each tower and floor the dynamic objects and the living monsters; player positions
    /// follow unless resetPlayerPosition is set. The seed and floor layouts are not written, so
    /// loading rebuilds them from Seed.
    /// </summary>
    public void SaveDungeon(XmlWriter writer, bool resetPlayerPosition)
    {
        writer.WriteStartElement("Dungeon");
        writer.WriteAttributeString("width", Width.ToString());
        writer.WriteAttributeString("height", Height.ToString());
        writer.WriteAttributeString("towers", NumTowers.ToString());
        writer.WriteAttributeString("floors", NumFloors.ToString());
        writer.WriteStartElement("Grid");
        var grid = GetComponent<BlockGridManager>();
        // Visibility flags are stored as 1 and 0 bytes; LoadDungeon maps any non-zero byte back to
        // true.
        writer.Write(Array.ConvertAll(grid.Visibility, b => b ? (byte)1 : (byte)0));
        writer.WriteEndElement();

        for (int tower = 0; tower < NumTowers; ++tower)
        {
            writer.WriteStartElement("Tower");
            writer.WriteAttributeString("index", tower.ToString());

            for (int floor = 0; floor < NumFloors; ++floor)
            {
                writer.WriteStartElement("Floor");
                writer.WriteAttributeString("index", floor.ToString());
                // Same tower-major indexing as the floor lists: floor + tower * NumFloors.
                Transform floorTransform = m_floorTransforms[floor + (tower*NumFloors)];

                // Write all the dynamic objects
                Transform dynamicObjects = floorTransform.FindChild("DynamicObjects");
                writer.WriteStartElement("DynamicObjects");
                writer.WriteAttributeString("count", dynamicObjects.childCount.ToString());
                int index = 0;
                foreach (Transform t in dynamicObjects.transform)
                {
                    // Clone is 7 characters
                    string dynamicObjectName = t.name.Substring(0, t.name.Length - 7);

                    writer.WriteStartElement("DynamicObject");
                    writer.WriteAttributeString("index", (index++).ToString());
                    writer.WriteAttributeString("type", dynamicObjectName);
                    writer.Write(t.position);
                    GridTransform gt = t.GetComponent<GridTransform>();
                    if (gt != null)
                    {
                        writer.Write(gt.Direction);
                    }
                    else
                    {
                        // Objects without a GridTransform are saved facing North, so the loader
                        // can always read a direction.
                        writer.Write(GridDirection.North);
                    }
                    // Obtain each of these objects and save it out
                    var components = t.gameObject.GetComponents<SerializableDungeonComponent>();
                    foreach (var component in components)
                    {
                        // Hacky use of the name, but all serializable components assume they will be created as separate components
                        writer.WriteStartElement(component.GetType().ToString());
                        component.WriteXml(writer);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                // Write all the monster objects
                Transform monsters = floorTransform.FindChild("Monsters");
                writer.WriteStartElement("Monsters");
                writer.WriteAttributeString("count", monsters.childCount.ToString());
                foreach (Transform t in monsters.transform)
                {
                    PartyComponent party = t.GetComponent<PartyComponent>();

                    writer.WriteStartElement("MonsterGroup");
                    // Only living members are counted and written, so dead monsters do not come
                    // back on load.
                    writer.WriteAttributeString("count", party.Party.LivingMembers.Count().ToString());
                    writer.WriteAttributeString("type", t.GetComponent<MonsterWander>().GroupType.ToString());
                    GridTransform gt = t.GetComponent<GridTransform>();
                    // The grid position is saved rather than the transform position; LoadMonsters
                    // turns it back into a world position as (X, 0, Y).
                    writer.Write(gt.Position);
                    writer.Write(gt.Direction);

                    foreach (Monster m in party.Party.LivingMembers)
                    {
                        writer.WriteStartElement("Monster");
                        writer.Write(m.MonsterClass.name);
                        writer.Write(m.Level);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        // With resetPlayerPosition set, no Player elements are written, and LoadDungeon then
        // respawns each player at its tower's entrance.
        if (resetPlayerPosition)
        {
        }
        else
        {
            foreach (Transform t in m_players)
            {
                writer.WriteStartElement("Player");
                writer.Write(t.position);
                writer.Write(t.rotation);
                writer.Write(t.GetComponent<PlayerController>().enabled);
                writer.WriteEndElement();
            }
        }


        writer.WriteEndElement();
    }

    /// <summary>
    /// Restores a dungeon written by SaveDungeon. Floor maps and static geometry are regenerated
    /// from the current Seed and Style, so both must match those in use when saving. Dynamic
    /// objects, monsters and players come from the file.
    /// </summary>
    public void LoadDungeon(XmlReader reader)
    {
        DestroyDungeon();

        Stopwatch sw = new Stopwatch();
        sw.Start();

        reader.MoveToContent();

        // The sizes come from the file, not from the style, so the generated maps match the saved
        // grid.
        Width = int.Parse(reader.GetAttribute("width"));
        Height = int.Parse(reader.GetAttribute("height"));
        NumTowers = int.Parse(reader.GetAttribute("towers"));
        NumFloors = int.Parse(reader.GetAttribute("floors"));
        reader.ReadStartElement("Dungeon");

        int width = NumTowers * Width + (NumTowers - 1);
        int height = NumFloors * Height + (NumFloors - 1);
        var grid = GetComponent<BlockGridManager>();
        grid.Reset(width, height);

        reader.MoveToContent();
        reader.ReadStartElement("Grid");
        // Any non-zero byte counts as visible.
        grid.Visibility = Array.ConvertAll(reader.Read<byte[]>(), b => b == 0 ? false : true);
        reader.ReadEndElement();

        Debug.LogWarning(string.Format("Building Dungeon: Lv {0}, Seed {1}, Style {2}, {3}x{4} {5}", Level, Seed, Style.name, Width, Height, NumFloors));

        int baseSeed = Seed;

        // Setup static list so we can query it during dungeon generation
        m_players = new List<Transform>();
        m_floors = new List<Map>();
        m_floorTransforms = new List<Transform>();
        m_stairsUp = new List<Transform>();
        m_stairsDown = new List<Transform>();

        Jammers = new List<MapJammer>();

        for (int tower = 0; tower < NumTowers; ++tower)
        {
            reader.MoveToContent();
            reader.ReadStartElement("Tower");
            GameObject towerObject = new GameObject("Tower " + tower);
            Transform towerTransform = towerObject.transform;
            towerTransform.parent = transform;

            for (int floor = 0; floor < NumFloors; ++floor)
            {
                // Repeats BuildDungeon's seed sequence exactly, so GenerateMap rebuilds the same
                // layout as the saved one.
                baseSeed += floor * 9113;

                reader.MoveToContent();
                reader.ReadStartElement("Floor");
                GameObject floorObject = new GameObject("Floor " + floor);
                Transform floorTransform = floorObject.transform;
                floorTransform.parent = towerTransform;
                m_floorTransforms.Add(floorTransform);

                bool active = true;

                Map map;
                // The shared boss floor is handled as in BuildDungeon, but only the static parent
                // is made here, because LoadDynamicObjects and LoadMonsters always create their
                // own parents.
                if (floor == NumFloors - 1 && Style.Settings.bossFloor)
                {
                    if (tower == 0)
                    {
                        map = Map.GenerateBossFloor(NumTowers, 7, Style.Settings.bossType);
                    }
                    else
                    {
                        active = false;
                        map = GetFloor(0, NumFloors-1);
                    }
                }
                else
                {
                    // Startlocation should be the exit of the floor below
                    Point startLocation = new Point(0, 0);
                    if (floor > 0)
                    {
                        var sc = m_floors[tower * NumFloors + floor - 1].SpecialCells.Find(sc1 => sc1.Type == SpecialCellType.Exit);
                        startLocation = sc.Location;
                    }

                    map = GenerateMap(
                        baseSeed,
                        tower,
                        floor,
                        floor != 0,
                        startLocation);
                }
                m_floors.Add(map);

                Vector3 floorOffset = GetFloorOffset(tower, floor);

                Debug.LogWarning(string.Format("Dungeon Map " + sw.ElapsedMilliseconds));

                var walls = map.GetWalls(floor);

                if (active)
                {
                    Random.seed = baseSeed + floor + floor * 41;
                    GenerateStaticDungeon(map, floorTransform, floorOffset, walls);
                    Debug.LogWarning(string.Format("Dungeon Static " + sw.ElapsedMilliseconds));
                }
                else
                {
                    GameObject staticObject = new GameObject("StaticObjects");
                    staticObject.transform.parent = floorTransform;
                }

                // Reseeding mirrors BuildDungeon even though the loaders read positions and levels
                // from the file.
                Random.seed = baseSeed + floor + floor * 13;
                LoadDynamicObjects(reader, floorTransform);
                Debug.LogWarning(string.Format("Load Dynamic " + sw.ElapsedMilliseconds));
                Random.seed = baseSeed + floor * 37;
                LoadMonsters(reader, floorTransform);
                Debug.LogWarning(string.Format("Load Monsters " + sw.ElapsedMilliseconds));

                // Closes the Floor element; each floor must contain exactly one DynamicObjects and
                // one Monsters element for the reads to stay in step.
                reader.ReadEndElement();
            }

            reader.ReadEndElement();
        }

        reader.MoveToContent();
        // A first Player element means positions were saved. Exactly NumTowers Player elements are
        // then read, so the file must hold one per tower.
        if (reader.IsStartElement("Player"))
        {
            for (int tower = 0; tower < NumTowers; ++tower)
            {
                reader.MoveToContent();
                reader.ReadStartElement("Player");
                Vector3 position = reader.Read<Vector3>();
                Quaternion rotation = reader.Read<Quaternion>();
                bool enabled = reader.Read<bool>();

                SpawnPlayer(position, rotation);

                // m_players was emptied above and SpawnPlayer appends, so index tower is the
                // player just spawned.
                m_players[tower].GetComponent<PlayerController>().enabled = enabled;

                reader.ReadEndElement();
            }
        }
        else
        {
            // Without saved players, each tower's first-floor entrance is rebuilt, and
            // CreateEntrance spawns that tower's player at it.
            for (int tower = 0; tower < NumTowers; ++tower)
            {
                Map map = GetFloor(tower, 0);
                var offset = GetFloorOffset(tower, 0);
                int mapIndex = tower * NumFloors;
                Transform dynamic = m_floorTransforms[mapIndex].FindChild("DynamicObjects");

                foreach (SpecialCell sc in map.SpecialCells)
                {
                    Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + offset;

                    switch (sc.Type)
                    {
                        case SpecialCellType.Entrance:
                            {
                                // The loaded entrance object is destroyed first, since
                                // CreateEntrance instantiates a new one; GetComponentInChildren
                                // picks the first DungeonEntrance under the floor's
                                // DynamicObjects.
                                DestroyImmediate(dynamic.GetComponentInChildren<DungeonEntrance>().gameObject);
                                CreateEntrance(0, dynamic, position, sc.Orientation);
                            }
                            break;
                    }
                }
            }
        }
        // Closes the Dungeon element; floor activation then always runs, unlike BuildDungeon where
        // ActivateFloors decides.
        reader.ReadEndElement();

        SetEnvironment();
        SetActiveFloors();

        Random.seed = (int)Time.realtimeSinceStartup;

        Debug.LogWarning(string.Format("Dungeon Time " + sw.ElapsedMilliseconds));
    }

    /// <summary>
    /// Recreates a floor's monster groups from a Monsters element. Each monster's class is looked
    /// up by name in the style's monster set, with the set's boss as a fallback.
    /// </summary>
    void LoadMonsters(XmlReader reader, Transform floorTransform)
    {
        // Spawn monster parties
        GameObject monstersObject = new GameObject("Monsters");
        Transform monsters = monstersObject.transform;
        monsters.parent = floorTransform;

        reader.MoveToContent();
        int monsterGroupCount = int.Parse(reader.GetAttribute("count"));
        reader.ReadStartElement("Monsters");
        // A group count of zero means SaveDungeon wrote a self-closing element, which
        // ReadStartElement has already consumed, so no end element is read in that case.
        if (monsterGroupCount > 0)
        {
            for (int i = 0; i < monsterGroupCount; ++i)
            {
                reader.MoveToContent();
                int monsterCount = int.Parse(reader.GetAttribute("count"));
                int type = int.Parse(reader.GetAttribute("type"));
                reader.ReadStartElement("MonsterGroup");
                Point pos = reader.Read<Point>();
                GridDirection dir = reader.Read<GridDirection>();
                Vector3 position = new Vector3(pos.X, 0, pos.Y);
                Quaternion rotation = GridTransform.DirectionToQuaternion(dir);

                List<int> monsterLevels = new List<int>();
                List<MonsterClass> monsterTypes = new List<MonsterClass>();
                for (int j = 0; j < monsterCount; ++j)
                {
                    reader.ReadStartElement("Monster");
                    string className = reader.Read<string>();
                    int monsterLevel = reader.Read<int>();

                    monsterLevels.Add(monsterLevel);

                    // Null entries in the monster set are skipped; if neither a regular class nor
                    // the boss has the saved name, mc stays null and is still added.
                    MonsterClass mc = Style.MonsterSet.Monsters.Find(mob => mob != null && mob.name == className);
                    if (null == mc)
                    {
                        if (Style.MonsterSet.Boss.name == className)
                            mc = Style.MonsterSet.Boss;
                    }
                    monsterTypes.Add(mc);

                    reader.ReadEndElement();
                }

                reader.ReadEndElement();

                // The saved type is compared as an integer against the boss roaming group type to
                // choose the party prefab.
                Transform monsterPartyTransform = type == (int)MonsterWander.RoamingGroupType.Boss ? BossMonsterParty : MonsterParty;
                SpawnMonsterGroup(monsterPartyTransform, monsters, position, rotation, monsterLevels, monsterTypes);
            }
            reader.ReadEndElement();
        }
    }

    /// <summary>
    /// Recreates a floor's dynamic objects. Each saved type name is resolved first through the
    /// style's parts, then through the fixed chest and tombstone names. The element count is only
    /// checked afterwards, as a consistency log.
    /// </summary>
    void LoadDynamicObjects(XmlReader reader, Transform floorTransform)
    {
        reader.MoveToContent();
        int dynamicObjectCount = int.Parse(reader.GetAttribute("count"));
        reader.ReadStartElement("DynamicObjects");

        GameObject dynamicObject = new GameObject("DynamicObjects");
        Transform dynamic = dynamicObject.transform;
        dynamic.parent = floorTransform;

        if (dynamicObjectCount > 0)
        {
            reader.MoveToContent();
            // The loop runs by element name rather than by count, so an unreadable entry can be
            // skipped without desynchronising the reader.
            while (reader.Name == "DynamicObject")
            {
                string type = reader.GetAttribute("type");

                reader.ReadStartElement("DynamicObject");
                Vector3 position = reader.Read<Vector3>();
                GridDirection gdir = reader.Read<GridDirection>();
                Quaternion rotation = GridTransform.DirectionToQuaternion(gdir);

                Transform part = Style.FindPartByName(type);
                if (null == part)
                {
                    switch (type)
                    {
                        case "TreasureChestLg":
                            part = TreasureLarge;
                            break;
                        case "TreasureChestMd":
                            part = TreasureMedium;
                            break;
                        case "TreasureChestSm":
                            part = TreasureSmall;
                            break;
                        case "Tombstone":
                            part = TombstoneTemplate;
                            break;
                        default:
                            Debug.LogError("Bad object " + type);
                            // For an unknown type, the inner elements are skipped up to the end
                            // tag, the tag is consumed, and the loop moves on to the next object.
                            while (reader.MoveToContent() != XmlNodeType.EndElement)
                                reader.Skip();
                            reader.ReadEndElement();
                            reader.MoveToContent();
                            continue;
                    }
                }

                Transform dynamicTransform = Instantiate(part, position, rotation) as Transform;
                dynamicTransform.parent = dynamic;

                // Component elements must appear in the same order as GetComponents returns them
                // on the new instance; a mismatch makes ReadStartElement throw.
                var components = dynamicTransform.gameObject.GetComponents<SerializableDungeonComponent>();
                foreach (var component in components)
                {
                    // Hacky use of the name, but all serializable components assume they will be created as separate components
                    reader.ReadStartElement(component.GetType().ToString());
                    component.ReadXml(reader);
                    reader.ReadEndElement();
                }

                reader.ReadEndElement();

                reader.MoveToContent();
            }
            // The mismatch is only logged; loading continues with whatever objects were created.
            if (dynamic.childCount != dynamicObjectCount)
            {
                Debug.LogError("dynamic object count mismatch");
            }
            // As in LoadMonsters, the end tag is read only when the count is non-zero, matching
            // the self-closing form written for an empty list.
            reader.ReadEndElement();
        }
    }

    /// <summary>
    /// Generates one floor map and retries with seed + 1, seed + 2 and so on after a
    /// GenerationException, for up to 100 attempts. Other exceptions propagate, and after 100
    /// failures the result is null.
    /// </summary>
    Map GenerateMap(int seed, int tower, int floor, bool forceStart, Point startLocation)
    {
        // baseTriggerId separates trigger ids per floor. Example: tower 2, floor 3 gives 2 * 1000
        // + 3 * 100 = 2300.
        DungeonFloorSettings floorSettings = new DungeonFloorSettings()
        {
            entranceIsDoor = floor == 0,
            singleExit = floor == NumFloors - 1,
            baseTriggerId = tower * 1000 + floor * 100,
        };

        bool success = false;
        int numTries = 0;

        Map map = null;
        do
        {
            try
            {
                map = Map.Generate(Width, Height, seed + numTries, Style.Settings, floorSettings, Style.Distribution, forceStart, startLocation);
                success = true;
            }
            catch (GenerationException e)
            {
                Debug.LogWarning("Failed to generate map\n" + e);
                success = false;
            }
            ++numTries;
        }
        while (!success && numTries < 100);

        if (!success)
        {
            Debug.LogWarning(string.Format("Dungeon Map Failed"));
        }
        return map;
    }

    #region Generate Dungeon

    /// <summary>
    /// Turns off ambient light and applies the style's linear fog range and colour globally through
    /// RenderSettings.
    /// </summary>
    void SetEnvironment()
    {
        RenderSettings.ambientLight = Color.black;

        RenderSettings.fog = true;
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = Style.Environment.FogStart;
        RenderSettings.fogEndDistance = Style.Environment.FogEnd;
        RenderSettings.fogColor = Style.Environment.FogColor;
    }

    /// <summary>
    /// Instantiates the geometry that never changes during play under a StaticObjects child:
    /// floors, ceilings, walls, corners, caps and archways. ActivateFloor and DeactivateFloor later
    /// toggle these objects.
    /// </summary>
    void GenerateStaticDungeon(Map floor, Transform floorTransform, Vector3 floorOffset, List<Wall> walls)
    {
        GameObject staticObject = new GameObject("StaticObjects");
        Transform parent = staticObject.transform;
        parent.parent = floorTransform;

        // Generate floor and ceilings
        for (int y = 0; y < floor.Height; ++y)
        {
            for (int x = 0; x < floor.Width; ++x)
            {
                // Only reachable cells get a floor and a ceiling; each part keeps its prefab
                // height and moves to the cell centre.
                if(floor.IsPointReachable(new Point(x,y)))
                {
                    Transform ceiling = Instantiate(Style.Parts.Ceilings.SelectOne()) as Transform;
                    ceiling.position = new Vector3(x, ceiling.position.y, Height - 1 - y) + floorOffset;
                    ceiling.transform.parent = parent;
                    Transform floorPart = Instantiate(Style.Parts.Floors.SelectOne()) as Transform;
                    floorPart.position = new Vector3(x, floorPart.position.y, Height - 1 - y) + floorOffset;
                    floorPart.transform.parent = parent;
                }
            }
        }

        // Generate walls
        foreach (Wall w in walls)
        {
            // Door walls are left to GenerateDynamicDungeon, which places door objects there
            // instead.
            if (w.Door)
            {
                continue;
            }
            // Find the middle of the cell
            Vector3 position = new Vector3(w.Location.X, 0.5f, Height - 1 - w.Location.Y) + floorOffset;
            // Move to the middle of the side and turn the door perpendicular to the wall
            // Input is N,E,S,W and rotation around Y is 0,90,180,270
            if (w.Orientation == Direction.North)
            {
                // North and West walls shift half a cell onto the cell edge; the other
                // orientations stay at the cell centre.
                position.z += 0.5f;
            }
            if (w.Orientation == Direction.West)
            {
                position.x -= 0.5f;
            }

            // The door is generated on the +X axis, so we can just do a 90 degrees y rotation on horz doors (North, South)
            Quaternion rotation = Quaternion.identity;
            if (w.Orientation == Direction.North)
            {
                // Rotate 90 degrees clockwise around Y
                rotation = Quaternion.AngleAxis(90, new Vector3(0,1,0));
            }

            // A wall in a cell that holds a wall-mounted key switch uses the first wall part so
            // the switch lines up with it; this matches on location only, so every wall in that
            // cell is affected.
            bool keyhole = false;
            foreach (var l in floor.LockedDoors)
            {
                if (l.WallSwitch)
                {
                    if (l.Key == w.Location)
                    {
                        keyhole = true;
                        break;
                    }
                }
            }

            Transform wallPart;
            if (keyhole)
            {
                // These are perfectly symetric, so fine to only use one orientation
                wallPart = Style.Parts.Walls[0];
            }
            else
            {
                wallPart = Style.Parts.Walls.FromArray();
            }

            Transform wall = Instantiate(wallPart, position, rotation) as Transform;
            wall.parent = parent;
        }

        List<CornerWall> corners = floor.GetCorners();
        foreach (CornerWall corner in corners)
        {
            // Generate a corner wall at this location
            // North is outside corner: 0,
            // East is top left
            // South is inside corner
            // West is right
            Vector3 position = new Vector3(corner.Location.X, 0, Height - 1 - corner.Location.Y) + floorOffset;

            // We don't need to do anything, since we rotate the parts in our own direction
            Transform cornerWall = Instantiate(Style.Parts.Corners[corner.Corner]) as Transform;
            // Adding to localPosition keeps the corner prefab's own offset, which carries its
            // orientation, and moves it to the cell.
            cornerWall.localPosition += position;
            cornerWall.parent = parent;
        }

        var caps = floor.GetCaps();
        foreach (var cap in caps)
        {
            Vector3 position = new Vector3(cap.Location.X, 0, Height - 1 - cap.Location.Y) + floorOffset;

            Transform capWall = Instantiate(Style.Parts.Caps[cap.Corner]) as Transform;
            capWall.localPosition += position;
            capWall.parent = parent;
        }


        // Generate special locations that can be generated now
        foreach (SpecialCell sc in floor.SpecialCells)
        {
            Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;
            switch (sc.Type)
            {
                // Archways use the same edge shift and rotation as plain walls.
                case SpecialCellType.Archway:
                {
                    position = new Vector3(sc.Location.X, 0.5f, Height - 1 - sc.Location.Y) + floorOffset;
                    if (sc.Orientation == Direction.North)
                    {
                        position.z += 0.5f;
                    }
                    if (sc.Orientation == Direction.West)
                    {
                        position.x -= 0.5f;
                    }

                    Quaternion rotation = Quaternion.identity;
                    if (sc.Orientation == Direction.North)
                    {
                        rotation = Quaternion.AngleAxis(90, new Vector3(0,1,0));
                    }
                    Transform archway = Instantiate(Style.Parts.Archway, position, rotation) as Transform;
                    archway.parent = parent;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Instantiates the objects that can change or be saved under a DynamicObjects child: doors,
    /// clutter, entrances, stairs, artifacts, misc parts, chests and traps. Locked doors are then
    /// given triggers and switches.
    /// </summary>
    void GenerateDynamicDungeon(int iFloor, Map floor, Transform floorTransform, Vector3 floorOffset, List<Wall> walls)
    {
        GameObject dynamicObject = new GameObject("DynamicObjects");
        Transform parent = dynamicObject.transform;
        parent.parent = floorTransform;

        List<Transform> triggeredDoors = new List<Transform>();
        List<LockedDoor> lockInfo = new List<LockedDoor>();

        // Generate doors
        foreach (Wall w in walls)
        {
            if (!w.Door)
            {
                continue;
            }
            // Find the middle of the cell
            Vector3 position = new Vector3(w.Location.X, 0.5f, Height - 1 - w.Location.Y) + floorOffset;
            // Move to the middle of the side and turn the door perpendicular to the wall
            // Input is N,E,S,W and rotation around Y is 0,90,180,270
            if (w.Orientation == Direction.North)
            {
                position.z += 0.5f;
            }
            if (w.Orientation == Direction.West)
            {
                position.x -= 0.5f;
            }

            // The door is generated on the +X axis, so we can just do a 90 degrees y rotation on horz doors (North, South)
            Quaternion rotation = Quaternion.identity;
            if (w.Orientation == Direction.North)
            {
                // Rotate 90 degrees clockwise around Y
                rotation = Quaternion.AngleAxis(90, new Vector3(0,1,0));
            }
            // A door counts as locked when one LockedDoor's two points are the wall's cell and the
            // cell reached by stepping through the door.
            bool locked = false;
            foreach (var l in floor.LockedDoors)
            {
                // LockedDoor is based on where the key is, so we have to move inward from the door to find the right place in LockInfo
                if (l.P0 == w.Location || l.P1 == w.Location)
                {
                    Point dst = floor.MoveTo(w.Location, w.Orientation);
                    if (l.P0 == dst || l.P1 == dst)
                    {
                        locked = true;
                        lockInfo.Add(l);
                        break;
                    }
                }
            }

            // lockInfo and triggeredDoors are filled together, so they share indices in the loop
            // at the end.
            Transform doorPart = locked ? Style.Parts.LockedDoor : Style.Parts.PartDoor;

            Transform door = Instantiate(doorPart, position, rotation) as Transform;
            if (locked)
            {
                triggeredDoors.Add(door);
            }
            door.parent = parent;
        }

        // Generate clutter
        if (Style.Clutter != null && Style.Clutter.Length > 0)
        {
            List<Point> clutter = floor.GetClutterLocations();
            // One clutter piece per six candidate cells, rounded down. Example: 20 candidates give
            // 3 pieces; each pick uses FromArray independently, so a cell can repeat.
            int count = clutter.Count / 6;
            List<Point> finalClutter = new List<Point>();
            for (int n = 0; n < count; ++n)
            {
                finalClutter.Add(clutter.FromArray());
            }

            foreach (Point p in finalClutter)
            {
                // Find the middle of the cell
                Vector3 position = new Vector3(p.X, 0, Height - 1 - p.Y) + floorOffset;
                // Random offset of up to 0.4 on x and z keeps clutter inside its cell.
                position += new Vector3(Random.value * 0.8f - 0.4f, 0, Random.value * 0.8f - 0.4f);
                var clut = Style.Clutter.FromArray();
                Transform clutterPart = Instantiate(clut, position, Quaternion.identity) as Transform;
                clutterPart.parent = parent;
            }
        }

        // A working copy of the misc parts; each part used is removed, and the copy is refilled
        // when empty, so a part repeats only after all have been used.
        List<Transform> misc = DuplicateList(Style.Parts.Misc);

        // Generate special locations that can be generated now
        foreach (SpecialCell sc in floor.SpecialCells)
        {
            Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;

            switch (sc.Type)
            {
                case SpecialCellType.Entrance:
                    {
                        CreateEntrance(iFloor, parent, position, sc.Orientation);
                    }
                    break;

                case SpecialCellType.Exit:
                    // Every floor but the top gets an exit staircase, recorded in m_stairsUp for
                    // pairing; the top floor, or a single-floor dungeon, gets the artifact
                    // instead.
                    if (NumFloors > 1 && iFloor < NumFloors - 1)
                    {
                        Transform stairsPrefab = Style.Settings.floorsGoDown ? Style.Parts.StairsDown : Style.Parts.StairsUp;
                        Transform t = Instantiate(stairsPrefab) as Transform;
                        t.position += position;
                        t.parent = parent;
                        m_stairsUp.Add(t);
                    }
                    else
                    {
                        // Add the artifact
                        Transform t = (Instantiate(Style.Artifact, position, Quaternion.identity) as Transform);
                        t.parent = parent;
                    }
                    break;

                case SpecialCellType.Artifact:
                    {
                        Transform t = (Instantiate(Style.Artifact, position, Quaternion.identity) as Transform);
                        t.parent = parent;
                    }
                    break;

                case SpecialCellType.Misc:
                    if (Style.Parts.Misc.Length > 0)
                    {
                        if (misc.Count == 0)
                        {
                            misc = DuplicateList(Style.Parts.Misc);
                        }
                        Transform miscPart = misc.FromArray();
                        misc.Remove(miscPart);
                        if (null != miscPart)
                        {
                            Transform t = (Instantiate(miscPart, position, Quaternion.identity) as Transform);
                            t.parent = parent;

                            MapJammer jammer = t.GetComponent<MapJammer>();
                            if (jammer != null)
                            {
                                Jammers.Add(jammer);
                            }
                        }
                    }
                    break;

                // Monster and Boss cells are filled later by GenerateMonsters, so nothing is
                // placed for them here.
                case SpecialCellType.Monster:
                    break;
                case SpecialCellType.Boss:
                    break;

                case SpecialCellType.Treasure:
                    {
                        var prefabs = new[] { TreasureSmall, TreasureMedium, TreasureLarge };
                        // Quality indexes the three chest templates directly and must be 0, 1 or
                        // 2.
                        Transform chestPrefab = prefabs[sc.Quality];
                        Transform treasure = Instantiate(chestPrefab, position, Quaternion.identity) as Transform;
                        treasure.parent = parent;
                        // Chest contents are rolled at the dungeon level plus one, from the
                        // generation seed active at this point.
                        treasure.GetComponentInChildren<Treasure>().ChooseTreasure(Level+1, sc.Quality);
                    }
                    break;

                case SpecialCellType.Trap:
                    {
                        Transform trap = Instantiate(Style.Parts.Traps.FromArray(), position, Quaternion.identity) as Transform;
                        trap.parent = parent;
                    }
                    break;

                case SpecialCellType.Archway:
                    break;

                // This is thrown after GenerateMap's retry loop, so it is not retried and
                // propagates out of BuildDungeon.
                default:
                    throw new GenerationException("Unknown cell type");
            }
        }

        // Every locked door takes its trigger from its lock; a switch is placed only for positive
        // triggers.
        for (int i = 0; i < triggeredDoors.Count; ++i)
        {
            Transform door = triggeredDoors[i];
            MovingDoor movingDoor = door.GetComponent<MovingDoor>();
            movingDoor.Locked = true;
            movingDoor.TriggerId = lockInfo[i].Trigger;
            if (movingDoor.TriggerId > 0)
            {
                AddSwitchToMap(parent, floorOffset, lockInfo[i]);
            }
        }
    }

    /// <summary>
    /// Copies the sequence into a new list so removals do not touch the style's array.
    /// </summary>
    List<T> DuplicateList<T>(IEnumerable<T> list)
    {
        return new List<T>(list);
    }


    /// <summary>
    /// Creates two monsters per Monster cell, with levels spread around the dungeon level, shuffles
    /// them into groups of up to four, and spawns one boss per Boss cell.
    /// </summary>
    void GenerateMonsters(Map floor, Transform floorTransform, Vector3 floorOffset)
    {
        // Spawn monster parties
        GameObject monstersObject = new GameObject("Monsters");
        Transform parent = monstersObject.transform;
        parent.parent = floorTransform;

        // First loop over all monster groups and find a minimum size
        List<SpecialCell> monsters = floor.SpecialCells.Where(sc => sc.Type == SpecialCellType.Monster).ToList();
        int groupCount = (monsters.Count());
        // Twice the group count is the total; with no Monster cells every loop below is skipped.
        int numMonsters = groupCount * 2;
        // Iterate over the monster cells and generate a group of an appropriate level. Prefer lower level monsters
        // Ensure Monster composition is average level +- 1
        int[] levelCount = new int[3];
        int[] levels = new int[3];
        if (Level == 0)
        {
            levels[1] = 2;
            // Level 0 uses levels 1 and 2 only, with a quarter of the monsters, rounded up, at
            // level 2. Example: 10 monsters give (10 + 3) / 4 = 3 at level 2 and 7 at level 1.
            levelCount[1] = (numMonsters + 3) / 4;
            levels[2] = 3;
            levelCount[2] = 0;
            levels[0] = 1;
            levelCount[0] = numMonsters - levelCount[1] - levelCount[2];
        }
        else
        {
            // Inner levels, lower, higher
            levels[0] = (1 + Level) - 1;
            // Example with Level 4 and 10 monsters: 10 / 3 = 3 at level 4, 10 / 5 = 2 at level 6,
            // and the other 5 at the centre level 5.
            levelCount[0] = numMonsters / 3;
            levels[1] = (1 + Level) + 1;
            levelCount[1] = numMonsters / 5;
            // Center
            levels[2] = 1 + Level;
            levelCount[2] = numMonsters - levelCount[0] - levelCount[1];
        }

        // Populate our candidate lists with this.
        List<int> monsterLevels = new List<int>(numMonsters);
        for (int l = 0; l < 3; ++l)
        {
            for (int n = 0; n < levelCount[l]; ++n)
            {
                monsterLevels.Add(levels[l]);
            }
        }
        RandomEx.Shuffle(RNG.Instance, monsterLevels);

        List<int>[] monsterLists = new List<int>[groupCount];
        // Every group gets one monster first, so no party is empty.
        for (int i = 0; i < groupCount; ++i)
        {
            monsterLists[i] = new List<int>();
            monsterLists[i].Add(monsterLevels[i]);
        }
        // Cap the number per party to the most we can fit visually
        int maxPartySize = 4;
        // The rest go to random groups below the cap; since the total is twice the group count and
        // the cap is four, a free group always exists and the retry loop ends.
        numMonsters -= groupCount;
        for (int i = 0; i < numMonsters; ++i)
        {
            int n;
            do
            {
                n = RNG.Instance.Next(0, groupCount);
            }
            while (monsterLists[n].Count >= maxPartySize);
            monsterLists[n].Add(monsterLevels[i + groupCount]);
        }

        for (int i = 0; i < monsters.Count; ++i)
        {
            SpecialCell sc = monsters[i];
            Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;
            SpawnMonsterGroup(position, monsterLists[i]);
        }

        // Boss level uses Level itself, not Level + 1, and the style's boss class.
        List<SpecialCell> boss = floor.SpecialCells.Where(sc => sc.Type == SpecialCellType.Boss).ToList();
        for (int i = 0; i < boss.Count; ++i)
        {
            SpecialCell sc = boss[i];
            Vector3 position = new Vector3(sc.Location.X, 0, Height - 1 - sc.Location.Y) + floorOffset;
            List<int> bossLevels = new List<int>();
            bossLevels.Add(Level);
            List<MonsterClass> bossTypes = new List<MonsterClass>();
            bossTypes.Add(Style.MonsterSet.Boss);
 
            // The boss's parent is found from its world position, as in the public
            // SpawnMonsterGroup.
            int towerIndex = GetTowerIndex(position);
            int floorIndex = GetFloorIndex(position);
            int towerFloorIndex = towerIndex * NumFloors + floorIndex;
            Transform bossFloorTransform = m_floorTransforms[towerFloorIndex];
            Transform parentTransform = bossFloorTransform.FindChild("Monsters");

            SpawnMonsterGroup(
                BossMonsterParty,
                parentTransform,
                position,
                Quaternion.identity,
                bossLevels,
                bossTypes);
        }
    }

    #endregion

    #region Entities

    /// <summary>
    /// Yaw for a facing direction: East is 0 degrees, South 90, West 180 and North 270 around the
    /// up axis.
    /// </summary>
    Quaternion DirectionToRotation(Direction direction)
    {
        switch (direction)
        {
            case Direction.North:
                return Quaternion.AngleAxis(270, Vector3.up);
            case Direction.East:
                return Quaternion.identity;
            case Direction.South:
                return Quaternion.AngleAxis(90, Vector3.up);
            case Direction.West:
                return Quaternion.AngleAxis(180, Vector3.up);
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Half-cell shift toward a side of the cell. North is +z because map Y is flipped into world
    /// z.
    /// </summary>
    Vector3 DirectionToOffset(Direction direction)
    {
        Vector3 offset = Vector3.zero;
        switch (direction)
        {
            case Direction.North:
                offset.z += 0.5f;
                break;
            case Direction.South:
                offset.z -= 0.5f;
                break;
            case Direction.East:
                offset.x += 0.5f;
                break;
            case Direction.West:
                offset.x -= 0.5f;
                break;
        }

        return offset;
    }

    /// <summary>
    /// On the first floor, places the dungeon entrance panel on the cell edge, turned along the
    /// wall, and spawns the player in the cell centre. On higher floors, places the arrival
    /// staircase and records it in m_stairsDown for pairing.
    /// </summary>
    void CreateEntrance(int iFloor, Transform parent, Vector3 position, Direction direction)
    {
        Debug.LogWarning("Entrance: " + position + " " + direction);
        Vector3 orgPos = position;
        Quaternion orgRot = Quaternion.identity;
        bool firstFloor = 0 == iFloor;
        if (firstFloor)
        {
            position.y = 0.5f;
            // Offset from the center of the square so the panel is depressed
            position += DirectionToOffset(direction);
            // Turn the entrance to face along the wall
            orgRot = DirectionToRotation(direction);
        }

        Transform entrancePrefab = Style.Parts.PartEntrance;
        if (!firstFloor)
        {
            // Arrival stairs use the opposite prefab to the exit stairs chosen in
            // GenerateDynamicDungeon, so each link has one of each.
            entrancePrefab = Style.Settings.floorsGoDown ? Style.Parts.StairsUp : Style.Parts.StairsDown;
        }
        Transform t = Instantiate(entrancePrefab) as Transform;
        t.position += position;
        t.rotation = orgRot;
        t.parent = parent;

        if (!firstFloor)
        {
            m_stairsDown.Add(t);
        }

        // Spawn player at the first location
        if (firstFloor)
        {
            // The player's facing is a fixed yaw per entrance side: North 180, East 270, South 0
            // and West 90.
            switch (direction)
            {
                case Direction.North:
                    orgRot = Quaternion.AngleAxis(180, Vector3.up);
                    break;
                case Direction.East:
                    orgRot = Quaternion.AngleAxis(270, Vector3.up);
                    break;
                case Direction.South:
                    orgRot = Quaternion.AngleAxis(0, Vector3.up);
                    break;
                case Direction.West:
                    orgRot = Quaternion.AngleAxis(90, Vector3.up);
                    break;
            }
            // Spawn outside the entrance
            SpawnPlayer(orgPos, orgRot);
        }
    }

    /// <summary>
    /// Sets the doors on the shared boss floor (tower 0's top floor) to follow the lock state of
    /// its staircases. Each door is matched to a staircase index by its trigger id plus 100.
    /// </summary>
    void LockBossDoors()
    {
        Transform parent = m_floorTransforms[NumFloors - 1];

        int[] triggers = new int[NumTowers];
        Staircase[] stairs = parent.GetComponentsInChildren<Staircase>();
        // Reads the first NumTowers staircases in hierarchy order; unlocked ones are marked -1.
        for (int i = 0; i < triggers.Length; ++i)
        {
            if (stairs[i].Locked)
            {
                triggers[i] = stairs[i].TriggerId;
            }
            else
            {
                triggers[i] = -1;
            }
        }

        var doors = parent.GetComponentsInChildren<MovingDoor>();
        foreach (MovingDoor d in doors)
        {
            // Our trigger is the stair trigger minus the offset of 100 we add later
            int stairIndex = d.TriggerId + 100;
            // A door whose staircase is unlocked is removed. Otherwise it is locked, opened
            // remotely, and shares the stair's trigger, so the stair's switch also opens it.
            if (triggers[stairIndex] == -1)
            {
                // This is an exit door, because our id isn't in the set of active stairs
                DestroyImmediate(d.gameObject);
            }
            else
            {
                d.Locked = true;
                d.RemoteSwitch = true;
                d.TriggerId = triggers[stairIndex];
            }
        }
    }

    /// <summary>
    /// Locks each tower's staircases with keys placed on floors of other towers, so progress needs
    /// travel between towers. It needs at least two towers and two floors.
    /// </summary>
    void LockStairs()
    {
        if (NumTowers <= 1 || NumFloors <= 1)
        {
            return;
        }

        // Give each stair a unique ID
        int keyId = 77000;

        {
            // Switch to 'try to lock all of them'
            int lockedStairs = (NumFloors - 1) * NumTowers;
            // keyed[t] counts the stairs locked so far in tower t, and it is also the floor where
            // the next key is placed on t; keyLocs keeps the key cells per floor.
            int[] keyed = new int[NumTowers];
            List<Point>[] keyLocs = new List<Point>[NumFloors * NumTowers];
            for (int i = 0; i < keyLocs.Length; ++i)
            {
                keyLocs[i] = new List<Point>();
            }
            // One pass per up staircase, (NumFloors - 1) * NumTowers in total. A pass that finds
            // no valid key cell still counts, so that stair stays unlocked.
            while (lockedStairs > 0)
            {
                lockedStairs--;
                // Select a random tower with at least one unkeyed stair
                int tower = -1;
                // Terminates because keyed only grows on successful passes, so some tower still
                // has an unlocked stair on every pass.
                do
                {
                    tower = Random.Range(0, NumTowers);    
                }
                while (keyed[tower] >= (NumFloors-1));

                // The partner tower is always different: Range(1, NumTowers) yields 1 to NumTowers
                // - 1. Example: 3 towers, tower 2 and a roll of 2 give (2 + 2) % 3 = 1.
                int upFloor = keyed[tower];

                // And a random neighbor 
                int neigh = (Random.Range(1, NumTowers) + tower) % NumTowers;

                int downFloor = keyed[neigh];
                // Special case on boss floors to be one floor less than base
                if (Style.Settings.bossFloor && downFloor == NumFloors - 1)
                    downFloor = NumFloors - 2;

                // Way down in the other floor, put the key
                int towerFloorIndex = downFloor + neigh * NumFloors;
                // Keys never go on the shared boss floor, because the boss case above moves them
                // to the floor below it.
                Map map = m_floors[towerFloorIndex];
                // Near the exit of that floor, but prefer numbers closer to 1, but not right there
                Point pos = map.ChooseKeyLocation(1, int.MaxValue, null, keyLocs[towerFloorIndex]);
                // An out-of-bounds result means no key cell was found; the stair is left unlocked.
                if (!map.InBounds(pos))
                {
                    // Abort
                    continue;
                }

                keyLocs[towerFloorIndex].Add(pos);
                keyed[tower]++;
                Cell cell = map[pos];

                SpecialCell key = new SpecialCell();
                key.Location = pos;

                // Everything is in terms of XY coordinates
                LockedDoor li = new LockedDoor() { Key = pos, Trigger = keyId++ };
                // lock the stairs above
                int upIndex = (NumFloors - 1) * tower + upFloor;
                // up stairs are stored NumFloors - 1 per tower in floor order, so the index is
                // (NumFloors - 1) * tower + upFloor; the stored pair gives the matching down
                // stair.
                int downIndex = m_stairPairs[upIndex];
                Transform up = m_stairsUp[upIndex];
                up.GetComponent<Staircase>().Locked = true;
                up.GetComponent<Staircase>().TriggerId = li.Trigger;
                // lock the stairs below
                Transform dn = m_stairsDown[downIndex];
                // Both ends get the same trigger, which is unique per lock because keyId is
                // incremented after each use.
                dn.GetComponent<Staircase>().Locked = true;
                dn.GetComponent<Staircase>().TriggerId = li.Trigger;

                // Check if we should link it to the wall
                if (map.SpecialCells[0].Location != pos)
                {
                    // Unless the key is on the floor's first special cell, it becomes a wall
                    // switch on the first side, in Direction values 0 to 3, that has a wall and no
                    // door.
                    for (int i = 0; i < 4; ++i)
                    {
                        Direction d = (Direction)(i);
                        if (cell.HasWall(d) && !cell.HasDoor(d))
                        {
                            li.WallSwitch = true;
                            li.WallOrientation = d;
                            break;
                        }
                    }
                }

                // Add the key node (Invisible)
                int fidx = m_floors.IndexOf(map);
                // IndexOf finds this map's slot, and the tower and floor are decoded from it to
                // get the offset.
                Vector3 floorOffset = GetFloorOffset(fidx / NumFloors, fidx % NumFloors);
                // Switches go under DynamicObjects, so SaveDungeon and LoadDungeon carry them like
                // other dynamic objects.
                AddSwitchToMap(m_floorTransforms[fidx].FindChild("DynamicObjects"), floorOffset, li);
            }
        }
    }

    /// <summary>
    /// Creates the switch object for a lock at its key cell. A wall switch is turned and pushed
    /// half a cell toward its wall; a floor switch sits in the cell centre.
    /// </summary>
    void AddSwitchToMap(Transform parentTransform, Vector3 floorOffset, LockedDoor switchInfo)
    {
        Transform switchPart;

        Vector3 switchPosition = new Vector3(switchInfo.Key.X, 0, Height - 1 - switchInfo.Key.Y) + floorOffset;
        Quaternion switchRotation = Quaternion.identity;
        // Wall switches need to move
        if (switchInfo.WallSwitch)
        {
            switchPart = Instantiate(Style.Parts.WallSwitch) as Transform;
            // Reorient the switch to face the right way
            switchPart.localRotation = DirectionToRotation(switchInfo.WallOrientation) * switchPart.localRotation;
            // Switches on a wall need to be moved toward the wall where you would expet them (Although when we add animations could be below, on or above)
            switchPart.localPosition += DirectionToOffset(switchInfo.WallOrientation) + switchPosition;
        }
        else
        {
            switchPart = Instantiate(Style.Parts.FloorSwitch, switchPosition, switchRotation) as Transform;
        }
        switchPart.parent = parentTransform;
        // The trigger links this switch to the doors and staircases with the same TriggerId.
        switchPart.GetComponent<Switch>().TriggerId = switchInfo.Trigger;
        switchPart.GetComponent<Switch>().Dir = switchInfo.WallOrientation;
    }

    /// <summary>
    /// Player objects are parented under this object, not under a floor, so they survive floor
    /// deactivation.
    /// </summary>
    void SpawnPlayer(Vector3 position, Quaternion orientation)
    {
        Transform player = Instantiate(PlayerSpawner, position, orientation) as Transform;
        player.parent = this.transform;
        m_players.Add(player);
    }

    /// <summary>
    /// Chooses a class for each level from the style, preferring classes whose base level does not
    /// exceed the monster's level, then spawns the group under the Monsters child of the floor
    /// found from the position.
    /// </summary>
    public void SpawnMonsterGroup(Vector3 position, List<int> monsterLevels)
    {
        monsterLevels.Shuffle();
        List<MonsterClass> monsterTypes = new List<MonsterClass>();
        for (int i = 0; i < monsterLevels.Count; ++i)
        {
            int monsterLevel = monsterLevels[i];

            // If no class qualifies, an error is logged and any non-null class is allowed.
            var monsterCandidates = Style.MonsterSet.Monsters.Where(m => m != null && m.Level <= monsterLevel);
            if (monsterCandidates.Count() == 0)
            {
                Debug.LogError("Bad dungeon style: " + Style.ToString());
                monsterCandidates = Style.MonsterSet.Monsters.Where(m => m != null);
            }
            MonsterClass monsterType = monsterCandidates.SelectOne();
            monsterTypes.Add(monsterType);
        }

        // An empty level list yields no types, and the group is not spawned.
        if (monsterTypes.Count == 0)
        {
            Debug.LogError("No valid monster types found");
            return;
        }

        int towerIndex = GetTowerIndex(position);
        int floorIndex = GetFloorIndex(position);
        int towerFloorIndex = towerIndex * NumFloors + floorIndex;

        Transform floorTransform = m_floorTransforms[towerFloorIndex];
        Transform parentTransform = floorTransform.FindChild("Monsters");

        SpawnMonsterGroup(MonsterParty, parentTransform, position, Quaternion.identity, monsterLevels, monsterTypes);
    }

    /// <summary>
    /// Spawns a party object and adds each monster in a battle slot picked from its index.
    /// monsterTypes must be at least as long as monsterLevels.
    /// </summary>
    void SpawnMonsterGroup(Transform monsterParty, Transform parentTransform, Vector3 position, Quaternion rotation, List<int> monsterLevels, List<MonsterClass> monsterTypes)
    {
        Transform partyTransform = Instantiate(monsterParty, position, rotation) as Transform;
        partyTransform.parent = parentTransform;
        PartyComponent monsterPartyComponent = partyTransform.gameObject.AddComponent("PartyComponent") as PartyComponent;
        monsterPartyComponent.Party = new Party();

        int monsterCount = monsterLevels.Count;

        for (int i = 0; i < monsterCount; ++i)
        {
            // We should use empty rows where we still have more members
            BattlePosition battlePos = (i % 2 == 0 ? BattlePosition.Left : BattlePosition.Right);
            // Even indices are left and odd are right; the first two are front row and the rest
            // rear.
            BattleRow row = (i >= 2 ? BattleRow.Rear : BattleRow.Front);

            // With an odd count the rear monsters take the centre, and a lone monster is centred.
            // Example: 3 monsters give front-left, front-right and rear-centre; 4 fill both rows
            // left and right.
            if ((monsterCount & 1) == 1)
            {
                if (i >= 2) // For odd numbers with more slot in the rear, use center
                {
                    battlePos = BattlePosition.Center;
                }
                if (monsterCount == 1) // If we only have one, use center
                {
                    battlePos = BattlePosition.Center;
                }
            }

            // Calculate battle slot from monster index
            var slot = new BattleSlot() {Position = battlePos, Row = row, SingleRow = monsterCount <= 2};
            AddMonsterToParty(monsterPartyComponent, monsterTypes[i], monsterLevels[i], slot);
        }
    }

    /// <summary>
    /// Builds a monster of the given class, levels it up monsterLevel times with a full heal after
    /// each step, adds it to the party, and creates its sprite under the party at the slot
    /// position.
    /// </summary>
    public Creature AddMonsterToParty(PartyComponent party, MonsterClass monsterType, int monsterLevel, BattleSlot slot)
    {
        Monster monster = Monster.CreateMonster(monsterType);

        // Level is base-1, so we add that, and spawn the next level
        for (int i = 0; i < monsterLevel; ++i)
        {
            // Monsters start from their class's base, so a level argument of 0 leaves them at that
            // base.
            monster.Class.LevelUp(monster, null);
            monster.Heal();
        }
        party.Party.AddToParty(monster);

        // Add old-school "MonsterVar1" sprite to spawner object so it appears where expected, then scale
        Transform spawnTransform = party.transform;
        Transform monsterTransform = Instantiate(monsterType.Monster, spawnTransform.position, spawnTransform.rotation) as Transform;
        // Scale the monster so it's twice as big at max to give the illusion of scale

        //Making sure we properly deal with upscalled unit, like deity enemies
        int levelDelta = monster.Level - monster.MonsterClass.Level;
        // Sprite width grows with levels above the class base. Example: a delta of 4 gives t = 3 /
        // 6 = 0.5, so a scale of 0.035; a delta of 1 or less gives 0.02 and 7 or more gives 0.05.
        Vector3 spriteScale = Vector3.Lerp(new Vector3(0.02f, 1, 0.02f), new Vector3(0.05f, 1, 0.05f), Mathf.Clamp01((levelDelta - 1) / 6f));



        monsterTransform.localScale = Vector3.one;
        Transform spriteTransform = monsterTransform.GetChild(0);
        Vector3 localPosition = monsterTransform.GetChild(0).localPosition; // sprite
        spriteTransform.localScale = spriteScale;
        // Raises the sprite in step with its scale so larger sprites do not sink into the floor.
        localPosition.y = spriteScale.z * 5 + localPosition.y;
        spriteTransform.localPosition = localPosition;

        SpriteAnimator sprite = monsterTransform.GetComponent<SpriteAnimator>();
        sprite.PrefixFront = monsterType.SpritePrefix;
        // Side and rear sprite prefixes fall back to the front prefix when left empty.
        sprite.PrefixSide = monsterType.SpritePrefixSide == string.Empty ? monsterType.SpritePrefix : monsterType.SpritePrefixSide;
        sprite.PrefixRear = monsterType.SpritePrefixRear == string.Empty ? monsterType.SpritePrefix :  monsterType.SpritePrefixRear;

        monster.BattleRow = slot.Row;
        monster.BattlePosition = slot.Position;
        monsterTransform.transform.parent = party.transform;
        MonsterController control = monsterTransform.GetComponent<MonsterController>();
        control.Creature = monster;
        control.SingleRow = slot.SingleRow;
        monsterTransform.localPosition = control.PartyPosition(monster.BattleRow, monster.BattlePosition);
        monsterTransform.rotation = Quaternion.identity;

        monster.Object = monsterTransform.gameObject;
        return monster;
    }

    /// <summary>
    /// Sums the children of every floor's Monsters object, including the empty copies for a shared
    /// boss floor.
    /// </summary>
    public int GetMonsterCount()
    {
        int count = 0;
        foreach (var t in m_floorTransforms)
        {
            count += t.FindChild("Monsters").GetChildCount();
        }
        return count;
    }

    public Transform GetMonsters(int floor)
    {
        return m_floorTransforms[floor].FindChild("Monsters");
    }

    /// <summary>
    /// Converts a world grid point to its flat floor index and activates that floor.
    /// </summary>
    public void ActivateFloor(Point pos)
    {
        int towerFloorIndex = GetTowerFloorIndex(pos);
        ActivateFloor(towerFloorIndex);
    }

    /// <summary>
    /// Wakes the static geometry and monster parties of one floor; the dynamic objects are not
    /// toggled. Every floor must have StaticObjects and Monsters children.
    /// </summary>
    public void ActivateFloor(int floor)
    {
        // Need to set floors active from floor-1 to floor+1 (maybe?)
        Transform floorTransform = m_floorTransforms[floor];
        Transform staticParent = floorTransform.FindChild("StaticObjects");
        foreach (Transform t in staticParent)
        {
            t.gameObject.SetActive(true);
        }
        Transform monsterParent = floorTransform.FindChild("Monsters");
        foreach (Transform t in monsterParent)
        {
            t.gameObject.SetActive(true);
        }
    }

    public void DeactivateFloor(Point pos)
    {
        int towerFloorIndex = GetTowerFloorIndex(pos);
        DeactivateFloor(towerFloorIndex);
    }

    public void DeactivateFloor(int floor)
    {
        // Need to set floors active from floor-1 to floor+1 (maybe?)
        Transform floorTransform = m_floorTransforms[floor];
        Transform staticParent = floorTransform.FindChild("StaticObjects");
        foreach (Transform t in staticParent)
        {
            t.gameObject.SetActive(false);
        }
        Transform monsterParent = floorTransform.FindChild("Monsters");
        foreach (Transform t in monsterParent)
        {
            t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Activates each floor that has a player on it and deactivates every other one.
    /// </summary>
    public void SetActiveFloors()
    {
        bool[] active = new bool[m_floors.Count];

        // First loop over all players
        foreach (Transform player in Players)
        {
            // Uses the player's grid position, which is in world grid coordinates, to find the
            // floor.
            int towerFloorIndex = GetTowerFloorIndex(player.GetComponent<GridTransform>().Position);
            active[towerFloorIndex] = true;
        }

        for (int i = 0; i < active.Length; ++i)
        {
            if (active[i])
            {
                ActivateFloor(i);
            }
            else
            {
                DeactivateFloor(i);
            }
        }
    }

    #endregion

    /// <summary>
    /// World grid point to local floor coordinates. Example with Width 16 and Height 16: (40, 20)
    /// becomes (6, 3).
    /// </summary>
    public Point WorldToFloor(Point p)
    {
        return new Point(p.X % (Width + 1), p.Y % (Height+ 1));
    }

    /// <summary>
    /// Reverse of WorldToFloor. Example: tower 2, floor 1 and point (6, 3) become (40, 20) with
    /// Width and Height 16.
    /// </summary>
    public Point FloorToWorld(int tower, int floor, Point p)
    {
        return new Point(p.X + tower * (Width + 1), p.Y + floor * (Height + 1));
    }

    /// <summary>
    /// Returns startPoint when no Item object occupies it; otherwise returns the nearest free
    /// reachable cell on the same floor. It falls back to startPoint when every cell is taken.
    /// </summary>
    Point FindEmptyTile(Point startPoint)
    {
        var grid = GetComponent<BlockGridManager>();
        var go = grid.FindObjects(startPoint, GameManager.Layers.Item).FirstOrDefault();
        // No conflict, so we are fine where we are
        if (null == go)
        {
            return startPoint;
        }

        // We need to convert all locations to world coordinates or we are confusing the grid manger
        Map map = GetFloor(startPoint);
        int floorIndex = GetFloorIndex(startPoint);
        int towerIndex = GetTowerIndex(startPoint);

        // Convert to world coordinates, including inversion
        var pts = map.ReachableLocations.ToList().ConvertAll(p => FloorToWorld(towerIndex, floorIndex, new Point(p.X, map.Height - 1 - p.Y)));

        // Reachable cells are flipped by the map height and shifted into world coordinates before
        // the occupancy test, since the grid manager only knows world coordinates.
        pts.RemoveAll(p => grid.FindObjects(p, GameManager.Layers.Item).Count != 0);
        if (pts.Count() == 0)
        {
            return startPoint;
        }

        // Sort by closest to the reference point
        Comparison<Point> comp = (p0, p1) =>
                            {
                                float d0 = (p0 - startPoint).GetLength();
                                float d1 = (p1 - startPoint).GetLength();
                                return d0.CompareTo(d1);
                            };
        // Sorting by straight-line distance from startPoint puts the nearest free cell first.
        pts.Sort(comp);
        return pts.First();
    }

    // Call this to do a periodic check to see if someone has died and the game is over
    public void CreateTombstone()
    {
        // Walks all players through Instance and acts only on parties with no living members.
        foreach (Transform t in Dungeon.Instance.Players)
        {
            Party party = t.GetComponent<PartyComponent>().Party;
            if (party.NumLivingMembers == 0)
            {
                // Find someplace a tombstone can be placed
                Point pos = t.GetComponent<GridTransform>().Position;
                // Looks for an unoccupied tile at or near the party's position, so the tombstone
                // does not overlap an item.
                Point newTile = FindEmptyTile(pos);
                // Add a tombstone
                Transform stone =
                    Instantiate(TombstoneTemplate, new Vector3(newTile.X, 0, newTile.Y), t.rotation) as Transform;
                // The tombstone keeps the party's active members as characters.
                Tombstone tombstone = stone.GetComponent<Tombstone>();
                tombstone.Characters = new List<Character>(party.ActiveMembers.Cast<Character>());

                int towerFloor = GetTowerFloorIndex(pos);
                // Parented under DynamicObjects so the tombstone is saved and reloaded like other
                // dynamic objects.
                Transform parent = m_floorTransforms[towerFloor].FindChild("DynamicObjects");
                stone.parent = parent;
            }
        }

    }
}
