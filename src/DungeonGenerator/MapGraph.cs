/*
 * Turns a finished Map into graphs for lock placement: first a node per open cell plus a node per
 * door, then a collapsed graph where each group of cells joined without doors is one node, with
 * door nodes between groups. FindBridges runs a bridge search on the collapsed graph and returns
 * the door nodes on a bridge, from which Map.LockDoor picks a door cutting the entrance off from
 * the goal. Node types come from the Map's special cells, so the graph must be built after they
 * are placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGenerator
{
	public class MapGraph
	{
		public enum MapNodeType
		{
			Start,
			End,
			Door,
			Room
		}

		public class MapNode
		{
			public MapNodeType Type;
			/// <summary>
			/// A cell node's one cell, a collapsed node's cells, or a door node's two cells, the
			/// North or West one first.
			/// </summary>
			public List<Point> Points = new List<Point>();
			public List<MapNode> Edges = new List<MapNode>();
			/// <summary>
			/// Cell and door nodes take their first point; a collapsed node takes the cell its
			/// flood fill started from.
			/// </summary>
			public Point Position;
		}

		public class Bridge
		{
			public MapNode u;
			public MapNode v;
		}

		public List<MapNode> Nodes = new List<MapNode>();
		public List<MapNode> CollapsedNodes = new List<MapNode>();
		/// <summary>
		/// Stack of the constructor's flood fill; it ends empty.
		/// </summary>
		public List<MapNode> OpenNodes = new List<MapNode>();
		/// <summary>
		/// The collapsed node being filled during construction; null afterwards.
		/// </summary>
		public MapNode m_currentNode;
		/// <summary>
		/// Replaced on each FindBridges call with every bridge edge found.
		/// </summary>
		public List<Bridge> m_allBridges = new List<Bridge>();

		// Nodes: one per open cell, linked through open sides, and one Door node per door.
		// CollapsedNodes: the cells joined without doors collapse into one node each, linked by the Door nodes.
		public MapGraph(Map map)
		{
			MapNode[,] cells = new MapNode[map.Width, map.Height];
			for (int y = 0; y < map.Height; ++y)
			{
				for (int x = 0; x < map.Width; ++x)
				{
					Point p = new Point(x, y);
					if (!map[p].IsSolid)
					{
						// cells holds the node per point so neighbours can be linked below; solid
						// cells stay null.
						cells[x, y] = new MapNode { Type = NodeType(map, new List<Point> { p }), Position = p };
						cells[x, y].Points.Add(p);
						Nodes.Add(cells[x, y]);
					}
				}
			}
			foreach (MapNode cell in Nodes.ToList())
			{
				foreach (Direction d in new[] { Direction.East, Direction.South })
				{
					Point p = cell.Position;
					Point n = map.MoveTo(p, d);
					// Only East and South sides are read, so each side is linked once, both ways.
					// An open side joins two cells directly; a walled side with a door gets a Door
					// node between them.
					if (!map[p].HasWall(d))
					{
						cell.Edges.Add(cells[n.X, n.Y]);
						cells[n.X, n.Y].Edges.Add(cell);
					}
					else if (map[p].HasDoor(d))
					{
						Nodes.Add(Door(p, n, cell, cells[n.X, n.Y]));
					}
				}
			}

			Dictionary<MapNode, MapNode> collapsed = new Dictionary<MapNode, MapNode>();
			foreach (MapNode cell in Nodes.Where(n => n.Type != MapNodeType.Door))
			{
				// Nodes run in row order, so each group starts from its first cell in that order;
				// cells already taken by an earlier fill are skipped.
				if (collapsed.ContainsKey(cell))
					continue;
				m_currentNode = new MapNode { Position = cell.Position };
				collapsed[cell] = m_currentNode;
				OpenNodes.Add(cell);
				// Depth-first, taking the last node added; cells are marked when pushed, so none
				// is pushed twice.
				while (OpenNodes.Count > 0)
				{
					MapNode open = OpenNodes[OpenNodes.Count - 1];
					OpenNodes.RemoveAt(OpenNodes.Count - 1);
					m_currentNode.Points.Add(open.Position);
					foreach (MapNode next in open.Edges.Where(e => e.Type != MapNodeType.Door && !collapsed.ContainsKey(e)))
					{
						collapsed[next] = m_currentNode;
						OpenNodes.Add(next);
					}
				}
				// The type looks at all the group's cells; a group holding both entrance and goal
				// becomes Start, as Map lists the entrance first.
				m_currentNode.Type = NodeType(map, m_currentNode.Points);
				CollapsedNodes.Add(m_currentNode);
			}
			m_currentNode = null;
			foreach (MapNode door in Nodes.Where(n => n.Type == MapNodeType.Door).ToList())
			{
				// Each door is rebuilt between the groups of its two cells; a door inside one
				// group links that node twice.
				CollapsedNodes.Add(Door(door.Points[0], door.Points[1], collapsed[door.Edges[0]], collapsed[door.Edges[1]]));
			}
		}

		// Door nodes whose removal splits the collapsed graph; m_allBridges gets every bridge edge (Tarjan)
		public List<MapNode> FindBridges()
		{
			m_allBridges = new List<Bridge>();
			Dictionary<MapNode, int> order = new Dictionary<MapNode, int>();
			Dictionary<MapNode, int> low = new Dictionary<MapNode, int>();
			foreach (MapNode node in CollapsedNodes)
			{
				if (!order.ContainsKey(node))
					Visit(node, null, order, low);
			}
			// A door node has one edge to each side, so it splits the graph when either edge is a
			// bridge.
			return CollapsedNodes.Where(n => n.Type == MapNodeType.Door && m_allBridges.Any(b => b.u == n || b.v == n)).ToList();
		}

		private void Visit(MapNode u, MapNode parent, Dictionary<MapNode, int> order, Dictionary<MapNode, int> low)
		{
			// Discovery index counts 0, 1, 2, and so on; low starts equal and falls to the
			// earliest node a back edge from the subtree reaches.
			order[u] = low[u] = order.Count;
			bool skippedParent = false;
			foreach (MapNode v in u.Edges)
			{
				// Only one edge back to the parent is skipped, so a parallel edge counts as a back
				// edge: a door with both ends in one group never becomes a bridge.
				if (v == parent && !skippedParent)
				{
					skippedParent = true;
				}
				else if (!order.ContainsKey(v))
				{
					Visit(v, u, order, low);
					low[u] = Math.Min(low[u], low[v]);
					// No back edge from v's subtree reaches u or above, so this edge is the only
					// link.
					if (low[v] > order[u])
						m_allBridges.Add(new Bridge { u = u, v = v });
				}
				else
				{
					low[u] = Math.Min(low[u], order[v]);
				}
			}
		}

		private static MapNode Door(Point p0, Point p1, MapNode node0, MapNode node1)
		{
			MapNode door = new MapNode { Type = MapNodeType.Door, Position = p0 };
			door.Points.Add(p0);
			door.Points.Add(p1);
			door.Edges.Add(node0);
			door.Edges.Add(node1);
			node0.Edges.Add(door);
			node1.Edges.Add(door);
			return door;
		}

		private static MapNodeType NodeType(Map map, List<Point> points)
		{
			// Special cells are read in list order, and the first Entrance, Exit or Artifact among
			// these points decides the type.
			foreach (SpecialCell sc in map.SpecialCells.Where(sc => points.Contains(sc.Location)))
			{
				if (sc.Type == SpecialCellType.Entrance)
					return MapNodeType.Start;
				if (sc.Type == SpecialCellType.Exit || sc.Type == SpecialCellType.Artifact)
					return MapNodeType.End;
			}
			return MapNodeType.Room;
		}
	}
}
