/*
 * Builds a seeded grid dungeon and answers layout questions about it. Generate runs a fixed
 * pipeline on one Map: it carves a maze from the start cell, trims dead ends, and tunnels some of
 * them into loops. It then cuts in rooms with doors or archways, adds hallway doors, places the
 * entrance, goal and distributed objects, builds a MapGraph and locks one bridge door.
 * GenerateBossFloor instead opens a plain grid with locked tower entrances along the bottom row.
 * Walls and doors live in Cell objects and are changed on both sides of a side through Open, Close
 * and SetDoor. Breadth-first distances from the entrance, cached on first use, decide reachability
 * for wall, corner and clutter output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGenerator
{
	public class Map
	{
		/// <summary>
		/// Sentinel for no point: it lies off the map, so as a block argument to Distances it
		/// matches no side, and ChooseKeyLocation returns it when nothing fits.
		/// </summary>
		private static readonly Point None = new Point(-1, -1);

		private Cell[,] m_cells;
		/// <summary>
		/// Room id per cell, numbered from 1 in carving order; 0 means the cell belongs to no room.
		/// </summary>
		private int[,] m_room;
		private int m_roomCount;
		/// <summary>
		/// Archways found while carving rooms; they join SpecialCells only at the end of
		/// PlaceSpecialCells, after the entrance and goal hold indices 0 and 1.
		/// </summary>
		private List<SpecialCell> m_archways = new List<SpecialCell>();
		/// <summary>
		/// Filled by EntranceDistance and never cleared, so it reflects the walls and entrances
		/// present at its first read.
		/// </summary>
		private int[,] m_entranceDistance;

		public int Width { get; private set; }
		public int Height { get; private set; }
		public MapGraph Graph { get; private set; }
		public List<SpecialCell> SpecialCells { get; private set; }
		public List<LockedDoor> LockedDoors { get; private set; }

		private Map(int width, int height)
		{
			Width = width;
			Height = height;
			m_cells = new Cell[width, height];
			m_room = new int[width, height];
			foreach (Point p in AllPoints())
			{
				m_cells[p.X, p.Y] = new Cell();
			}
			SpecialCells = new List<SpecialCell>();
			LockedDoors = new List<LockedDoor>();
		}

		public Cell this[Point p]
		{
			get { return m_cells[p.X, p.Y]; }
		}

		public IEnumerable<Point> ReachableLocations
		{
			get { return AllPoints().Where(IsPointReachable); }
		}

		private int[,] EntranceDistance
		{
			get
			{
				// Must not be read first before an Entrance special cell exists: with no sources
				// every cell would stay at -1 and that result would be kept. In Generate the first
				// read is in PlaceSpecialCells, right after the entrance is added.
				if (m_entranceDistance == null)
				{
					m_entranceDistance = Distances(SpecialCells.Where(sc => sc.Type == SpecialCellType.Entrance).Select(sc => sc.Location), None, None);
				}
				return m_entranceDistance;
			}
		}

		public static Map Generate(int width, int height, int seed, DungeonGenerationSettings settings, DungeonFloorSettings floorSettings, DungeonObjectDistribution distribution, bool forceStart, Point startLocation)
		{
			// Every random draw below goes through RNG.Instance, so a seed gives the same map only
			// while the steps keep this order.
			RNG.CreateInstance(seed);
			Map map = new Map(width, height);
			// Without a forced start, an entrance meant as a door goes on the top row or east
			// column (see RandomEdgeCell); otherwise any cell may be the start.
			Point start = forceStart ? startLocation : floorSettings.entranceIsDoor ? map.RandomEdgeCell() : new Point(RNG.Instance.Next(0, width), RNG.Instance.Next(0, height));
			if (!map.InBounds(start))
			{
				throw new GenerationException("start location " + start + " is outside the map");
			}
			// Order matters: dead-end filling keeps the start open, and rooms are scored against
			// the passages already carved. Special cells need the final walls for their distances,
			// the graph needs the special cells for its Start and End nodes, and LockDoor needs
			// the graph.
			map.CarveMaze(start, settings.twistiness);
			map.FillDeadEnds(settings.sparseness, start);
			map.AddLoops(settings.loopiness, settings.twistiness);
			map.PlaceRooms(settings.rooms, settings.archwayPercent);
			map.AddHallwayDoors(settings.hallwayDoorPercent);
			map.PlaceSpecialCells(start, floorSettings.singleExit, distribution);
			map.Graph = new MapGraph(map);
			map.LockDoor(floorSettings.baseTriggerId);
			return map;
		}

		public static Map GenerateBossFloor(int numTowers, int size, SpecialCellType bossType)
		{
			// Entrances sit size/numTowers apart, so more towers than columns would put two on one
			// cell.
			if (numTowers > size)
			{
				throw new GenerationException("no room for " + numTowers + " towers on the boss floor");
			}
			Map map = new Map(size, size);
			// Rows 0 to size-2 become one open hall; the bottom row is never opened, and its cells
			// are joined only through the tower doors.
			foreach (Point p in map.AllPoints().Where(p => p.Y < size - 1))
			{
				if (p.X < size - 1)
					map.Open(p, Direction.East);
				if (p.Y < size - 2)
					map.Open(p, Direction.South);
			}
			for (int i = 0; i < numTowers; ++i)
			{
				// Each entrance is at the centre of an equal slice of the bottom row: size 10 with
				// 2 towers gives x = 10/4 = 2 and 30/4 = 7.
				Point entrance = new Point((2 * i + 1) * size / (2 * numTowers), size - 1);
				map.SetDoor(entrance, Direction.North);
				map.SpecialCells.Add(new SpecialCell { Location = entrance, Type = SpecialCellType.Entrance });
				// The key sits on the entrance cell itself, and triggers count up from -100 by
				// tower index.
				map.LockedDoors.Add(new LockedDoor { P0 = entrance, P1 = map.MoveTo(entrance, Direction.North), Key = entrance, Trigger = i - 100 });
			}
			map.SpecialCells.Add(new SpecialCell { Location = new Point(size / 2, 1), Type = bossType });
			map.Graph = new MapGraph(map);
			return map;
		}

		/// <summary>
		/// Meant for neighbouring points; for any other pair the first test that holds wins, and
		/// equal points give West.
		/// </summary>
		public static Direction GetDirection(Point from, Point to)
		{
			if (to.Y < from.Y)
				return Direction.North;
			if (to.X > from.X)
				return Direction.East;
			if (to.Y > from.Y)
				return Direction.South;
			return Direction.West;
		}

		public static Direction GetOppositeDirection(Direction d)
		{
			// Adding two modulo four turns a direction around when the four values run clockwise
			// from North, so East gives West.
			return (Direction)(((int)d + 2) % 4);
		}

		public List<Wall> GetWalls(int floor)
		{
			List<Wall> walls = new List<Wall>();
			// Index 0 is the entrance, as PlaceSpecialCells adds it first.
			SpecialCell entrance = SpecialCells[0];
			foreach (Point p in ReachableLocations)
			{
				for (int i = 0; i < 4; ++i)
				{
					Direction d = (Direction)i;
					Point n = MoveTo(p, d);
					bool northOrWest = d == Direction.North || d == Direction.West;
					// Each side once: a cell owns its North and West sides, and its South and East sides where nothing is reachable beyond
					bool owned = northOrWest || !IsPointReachable(n);
					// On floor 0 the entrance panel stands in place of the outer wall
					bool entranceSide = floor == 0 && p == entrance.Location && d == entrance.Orientation;
					if (this[p].HasWall(d) && owned && !entranceSide)
					{
						// A South or East side is stored as the North or West side of the cell
						// beyond, which can lie just off the map, so every Wall has a North or
						// West orientation.
						walls.Add(northOrWest
							? new Wall { Location = p, Orientation = d, Door = this[p].HasDoor(d) }
							: new Wall { Location = n, Orientation = GetOppositeDirection(d), Door = this[p].HasDoor(d) });
					}
				}
			}
			return walls;
		}

		public List<CornerWall> GetCorners()
		{
			// A corner post wherever both walls meeting at a corner of a reachable cell are
			// present.
			return CornerWalls((p, a, b) => this[p].HasWall(a) && this[p].HasWall(b));
		}

		public List<CornerWall> GetCaps()
		{
			// A cap wherever this cell lacks both walls of a corner, yet a neighbour across one of
			// them has a wall running into that corner.
			return CornerWalls((p, a, b) => !this[p].HasWall(a) && !this[p].HasWall(b) && (this[MoveTo(p, a)].HasWall(b) || this[MoveTo(p, b)].HasWall(a)));
		}

		public List<Point> GetClutterLocations()
		{
			List<Point> taken = Occupied();
			// Clutter needs a free reachable cell with at least one wall that is not a door to
			// stand against.
			return ReachableLocations.Where(p => !taken.Contains(p) && PlainWalls(p).Any()).ToList();
		}

		public bool IsPointReachable(Point p)
		{
			// The bounds test comes first so points off the map never index the distance array.
			return InBounds(p) && EntranceDistance[p.X, p.Y] >= 0;
		}

		public bool InBounds(Point p)
		{
			return p.X >= 0 && p.X < Width && p.Y >= 0 && p.Y < Height;
		}

		public Point MoveTo(Point p, Direction d)
		{
			switch (d)
			{
				case Direction.North:
					return new Point(p.X, p.Y - 1);
				case Direction.East:
					return new Point(p.X + 1, p.Y);
				case Direction.South:
					return new Point(p.X, p.Y + 1);
				default:
					return new Point(p.X - 1, p.Y);
			}
		}

		public Point ChooseKeyLocation(int minDistance, int maxDistance, List<Point> unused, List<Point> exclude)
		{
			// Distances run from the Exit cells. A floor whose goal is an Artifact has none, so
			// every distance is -1, and with minDistance of 0 or more None comes back.
			int[,] dist = Distances(SpecialCells.Where(sc => sc.Type == SpecialCellType.Exit).Select(sc => sc.Location), None, None);
			List<Point> taken = Occupied();
			List<Point> candidates = AllPoints().Where(p => dist[p.X, p.Y] >= minDistance && dist[p.X, p.Y] <= maxDistance && !taken.Contains(p) && !exclude.Contains(p)).ToList();
			if (candidates.Count == 0)
			{
				return None;
			}
			int nearest = candidates.Min(p => dist[p.X, p.Y]);
			// Only the candidates nearest the exit are drawn from: with minDistance 3, maxDistance
			// 6 and candidates at 4, 4 and 5, one of the two at 4 is chosen.
			return RNG.SelectOne(candidates.Where(p => dist[p.X, p.Y] == nearest).ToList());
		}

		public List<Point> Neighbours(Point p)
		{
			List<Point> neighbours = new List<Point>();
			for (int d = 0; d < 4; ++d)
			{
				Point n = MoveTo(p, (Direction)d);
				if (InBounds(n))
				{
					neighbours.Add(n);
				}
			}
			return neighbours;
		}

		public List<Point> OpenNeighbours(Point p)
		{
			// Only sides with no wall count, so unlike IsPassage a door on a walled side does not.
			return Neighbours(p).Where(n => !this[p].HasWall(GetDirection(p, n))).ToList();
		}

		private IEnumerable<Point> AllPoints()
		{
			// Row by row from the top; callers that take the first match or keep ties in a list
			// see points in this order.
			for (int y = 0; y < Height; ++y)
			{
				for (int x = 0; x < Width; ++x)
				{
					yield return new Point(x, y);
				}
			}
		}

		private bool IsPassage(Point p, Direction d)
		{
			// A door counts as a way through even where the side keeps its wall.
			return !this[p].HasWall(d) || this[p].HasDoor(d);
		}

		private bool IsRoom(Point p)
		{
			return m_room[p.X, p.Y] != 0;
		}

		private IEnumerable<Direction> PlainWalls(Point p)
		{
			// Checked in this order, so LockDoor's FirstOrDefault prefers a North wall, then West,
			// South, East.
			return new[] { Direction.North, Direction.West, Direction.South, Direction.East }.Where(d => this[p].HasWall(d) && !this[p].HasDoor(d));
		}

		private List<Point> Occupied()
		{
			// Cells holding an object or a key; archways are left out, so clutter and keys may
			// share a cell with one.
			return SpecialCells.Where(sc => sc.Type != SpecialCellType.Archway).Select(sc => sc.Location).Concat(LockedDoors.Select(l => l.Key)).ToList();
		}

		private void Open(Point p, Direction d)
		{
			// Both cells of the side change so their records agree; the cell beyond must be on the
			// map or the array index throws.
			Direction opposite = GetOppositeDirection(d);
			this[p].ClearWall(d);
			this[p].ClearDoor(d);
			this[MoveTo(p, d)].ClearWall(opposite);
			this[MoveTo(p, d)].ClearDoor(opposite);
		}

		private void Close(Point p, Direction d)
		{
			// Door flags are left as they are; only the wall is set, on both cells.
			this[p].SetWall(d);
			this[MoveTo(p, d)].SetWall(GetOppositeDirection(d));
		}

		private void SetDoor(Point p, Direction d)
		{
			this[p].SetDoor(d);
			this[MoveTo(p, d)].SetDoor(GetOppositeDirection(d));
		}

		// BFS over open sides and doors; the side between block0 and block1 counts as closed
		private int[,] Distances(IEnumerable<Point> from, Point block0, Point block1)
		{
			// -1 marks a cell not yet reached, which callers read as unreachable.
			int[,] dist = new int[Width, Height];
			foreach (Point p in AllPoints())
			{
				dist[p.X, p.Y] = -1;
			}
			// The list is the queue: reading by index and appending behind needs no dequeue, and
			// each cell is appended once, when it first gets a distance.
			List<Point> queue = from.ToList();
			foreach (Point p in queue)
			{
				dist[p.X, p.Y] = 0;
			}
			for (int i = 0; i < queue.Count; ++i)
			{
				Point p = queue[i];
				for (int d = 0; d < 4; ++d)
				{
					Point n = MoveTo(p, (Direction)d);
					// None matches no cell, so callers passing None block nothing.
					bool blocked = (p == block0 && n == block1) || (p == block1 && n == block0);
					if (IsPassage(p, (Direction)d) && !blocked && dist[n.X, n.Y] < 0)
					{
						// E.g. an entrance at (0,0) open to the east gives (1,0) distance 1, and
						// each cell beyond one more.
						dist[n.X, n.Y] = dist[p.X, p.Y] + 1;
						queue.Add(n);
					}
				}
			}
			return dist;
		}

		// On the North or East wall: the entrance panel stands half a cell that way, and GridTransform's truncation keeps it in the entrance cell
		private Point RandomEdgeCell()
		{
			// Each edge is chosen half the time; the corner (Width-1, 0) can come from either.
			return RNG.Instance.Next(0, 2) == 0 ? new Point(RNG.Instance.Next(0, Width), 0) : new Point(Width - 1, RNG.Instance.Next(0, Height));
		}

		// Picks the next direction (see DirectionChooser) that stays in bounds and passes the test
		private bool ChooseDirection(Point p, ref Direction d, float twistiness, Func<Direction, bool> test)
		{
			// The chooser starts from the current d and offers further directions until
			// GetNextDirection reports none left.
			DirectionChooser chooser = new DirectionChooser(d, twistiness);
			do
			{
				if (InBounds(MoveTo(p, chooser.Direction)) && test(chooser.Direction))
				{
					// d changes only on success, so on failure the caller keeps its old direction.
					d = chooser.Direction;
					return true;
				}
			}
			while (chooser.GetNextDirection());
			return false;
		}

		private void CarveMaze(Point start, float twistiness)
		{
			// Cells that may still have unvisited neighbours; carving goes on from the newest cell
			// until it is stuck.
			List<Point> active = new List<Point> { start };
			this[start].Visited = true;
			int current = 0;
			// d carries the last carved direction into the next choice.
			Direction d = (Direction)RNG.Instance.Next(0, 4);
			// Stops once every cell is visited: a 2x1 map opens one side and ends at 2, and a 1x1
			// map carves nothing.
			for (int visited = 1; visited < Width * Height; )
			{
				Point from = active[current];
				if (ChooseDirection(from, ref d, twistiness, dir => !this[MoveTo(from, dir)].Visited))
				{
					Open(from, d);
					this[MoveTo(from, d)].Visited = true;
					active.Add(MoveTo(from, d));
					current = active.Count - 1;
					++visited;
				}
				else
				{
					// A dead end: go on from a random cell carved before
					active.RemoveAt(current);
					current = RNG.Instance.Next(0, active.Count);
				}
			}
		}

		private void FillDeadEnds(int passes, Point keep)
		{
			// Each pass closes the last cell of every dead-end corridor, so 3 passes cut up to 3
			// cells off each; keep is skipped so the start stays open.
			for (int i = 0; i < passes; ++i)
			{
				// The list is taken before closing, and each cell is checked again: closing a cell
				// also shuts the side of its neighbour, which may no longer be a dead end when its
				// turn comes.
				foreach (Point p in AllPoints().Where(q => q != keep && this[q].IsDeadEnd).ToList())
				{
					if (this[p].IsDeadEnd)
					{
						// GetDeadEnd gives the one open side, and Close shuts it from both cells.
						Close(p, (Direction)this[p].GetDeadEnd());
					}
				}
			}
		}

		// A dead end, by the loopiness chance, tunnels on until it joins a passage
		private void AddLoops(float loopiness, float twistiness)
		{
			foreach (Point deadEnd in AllPoints().Where(p => this[p].IsDeadEnd).ToList())
			{
				// An earlier tunnel may already have joined this cell. A draw at or above
				// loopiness skips it, so 0 never tunnels and 1 always does.
				if (!this[deadEnd].IsDeadEnd || RNG.Instance.NextDouble() >= loopiness)
					continue;
				Point p = deadEnd;
				// Tunnelling heads straight away from the one open side.
				Direction d = GetOppositeDirection((Direction)this[p].GetDeadEnd());
				bool joined = false;
				// Only walled sides are candidates, so the tunnel never goes back through a side
				// it opened; it stops on meeting an open cell or when no walled side in bounds is
				// left.
				while (!joined && ChooseDirection(p, ref d, twistiness, dir => this[p].HasWall(dir)))
				{
					Point next = MoveTo(p, d);
					// Read before Open, after which the next cell would look open anyway.
					joined = !this[next].IsSolid;
					Open(p, d);
					p = next;
				}
			}
		}

		private void PlaceRooms(DungeonRoomGeneration rooms, float archwayPercent)
		{
			// Next's upper bound is exclusive, hence the +1 so maxRooms can be drawn; the size
			// draws do the same.
			int count = RNG.Instance.Next(rooms.minRooms, rooms.maxRooms + 1);
			for (int i = 0; i < count; ++i)
			{
				int w = RNG.Instance.Next(rooms.minSize, rooms.maxSize + 1);
				// Height blends the width with a second draw by squareness: 1 gives a square, 0 an
				// independent height. Math.Round rounds halves to even, so w 3, draw 2 and
				// squareness 0.5 give 2.5, rounded to 2.
				int h = (int)Math.Round(w * rooms.squareness + RNG.Instance.Next(rooms.minSize, rooms.maxSize + 1) * (1 - rooms.squareness));
				// Lowest score wins: 3 per passage cell covered, 1 per passage cell touched, never over another room
				List<Point> best = new List<Point>();
				int bestScore = int.MaxValue;
				for (int y = 0; y + h <= Height; ++y)
				{
					for (int x = 0; x + w <= Width; ++x)
					{
						List<Point> room = RoomCells(x, y, w, h);
						if (room.Count == 0 || room.Any(IsRoom))
							continue;
						// E.g. a room covering 2 passage cells with 4 open cells along its outside
						// scores 2*3 + 4 = 10.
						int score = room.Count(p => !this[p].IsSolid) * 3 + Boundary(room).Count(s => !this[MoveTo(s.Key, s.Value)].IsSolid);
						// A score of 0 means the room would touch no passage, so it is skipped;
						// equal best scores are all kept.
						if (score == 0 || score > bestScore)
							continue;
						if (score < bestScore)
							best.Clear();
						bestScore = score;
						best.Add(new Point(x, y));
					}
				}
				// Also reached when the room is wider or taller than the map, or when every spot
				// overlaps a room.
				if (best.Count == 0)
				{
					throw new GenerationException(string.Format("no place for a {0}x{1} room", w, h));
				}
				Point corner = RNG.SelectOne(best);
				CarveRoom(RoomCells(corner.X, corner.Y, w, h), archwayPercent);
			}
		}

		private List<Point> RoomCells(int x, int y, int w, int h)
		{
			// Row by row from the top-left, so the first point is the top-left corner and the last
			// the bottom-right, as InRoom needs.
			return Enumerable.Range(0, w * h).Select(k => new Point(x + k % w, y + k / w)).ToList();
		}

		private static bool InRoom(List<Point> room, Point p)
		{
			// Needs a non-empty room: the bounding box comes from its first and last points.
			Point first = room[0];
			Point last = room[room.Count - 1];
			return p.X >= first.X && p.X <= last.X && p.Y >= first.Y && p.Y <= last.Y;
		}

		private List<KeyValuePair<Point, Direction>> Boundary(List<Point> room)
		{
			List<KeyValuePair<Point, Direction>> sides = new List<KeyValuePair<Point, Direction>>();
			foreach (Point p in room)
			{
				for (int d = 0; d < 4; ++d)
				{
					Point n = MoveTo(p, (Direction)d);
					// Sides on the map edge are left out; a corner cell can give two sides.
					if (InBounds(n) && !InRoom(room, n))
						sides.Add(new KeyValuePair<Point, Direction>(p, (Direction)d));
				}
			}
			return sides;
		}

		// The room is opened inside; each passage through its edge becomes a door or an archway
		private void CarveRoom(List<Point> room, float archwayPercent)
		{
			List<KeyValuePair<Point, Direction>> boundary = Boundary(room);
			List<KeyValuePair<Point, Direction>> contacts = boundary.Where(s => IsPassage(s.Key, s.Value)).ToList();
			List<KeyValuePair<Point, Direction>> touching = boundary.Where(s => !this[MoveTo(s.Key, s.Value)].IsSolid).ToList();
			// A room that meets no passable side but has open cells beside it gets one random
			// walled side as a contact, so it still joins the maze.
			if (contacts.Count == 0 && touching.Count > 0)
			{
				contacts.Add(RNG.SelectOne(touching));
			}
			foreach (Point p in room)
			{
				for (int d = 0; d < 4; ++d)
				{
					// Every inner side is opened, clearing any walls the maze left inside the
					// footprint.
					if (InRoom(room, MoveTo(p, (Direction)d)))
						Open(p, (Direction)d);
				}
			}
			foreach (KeyValuePair<Point, Direction> s in contacts)
			{
				Point p = s.Key;
				Direction d = s.Value;
				// Sides that already have a door, and open sides into an earlier room such as its
				// archways, are left as they are.
				if (this[p].HasDoor(d) || (!this[p].HasWall(d) && IsRoom(MoveTo(p, d))))
					continue;
				// archwayPercent is on a 0 to 100 scale.
				if (RNG.Instance.NextDouble() * 100 < archwayPercent)
				{
					Open(p, d);
					bool northOrWest = d == Direction.North || d == Direction.West;
					// Stored against the North or West side, as GetWalls stores walls: an archway
					// on a room's East side is recorded on the cell beyond, facing West.
					m_archways.Add(new SpecialCell { Location = northOrWest ? p : MoveTo(p, d), Orientation = northOrWest ? d : GetOppositeDirection(d), Type = SpecialCellType.Archway });
				}
				else
				{
					SetDoor(p, d);
				}
			}
			// Counted up first, so ids start at 1; they are written only now, so IsRoom above sees
			// earlier rooms only.
			++m_roomCount;
			foreach (Point p in room)
			{
				m_room[p.X, p.Y] = m_roomCount;
			}
		}

		private void AddHallwayDoors(float hallwayDoorPercent)
		{
			foreach (Point p in AllPoints())
			{
				// Only East and South, so each side between two cells is tested once.
				foreach (Direction d in new[] { Direction.East, Direction.South })
				{
					Point n = MoveTo(p, d);
					// Open sides only, and none touching a room, since CarveRoom has already set
					// room doors.
					if (InBounds(n) && !this[p].HasWall(d) && !IsRoom(p) && !IsRoom(n) && RNG.Instance.NextDouble() * 100 < hallwayDoorPercent)
						SetDoor(p, d);
				}
			}
		}

		// Entrance first, then the Exit (or on the top floor the Artifact) farthest from it, then the distribution,
		// two steps or more from the entrance, and a misc object in each room
		private void PlaceSpecialCells(Point start, bool singleExit, DungeonObjectDistribution distribution)
		{
			// The first direction, in the order 0 to 3, leading off the map; for a start inside
			// the map this falls back to the default Direction.
			Direction outside = Enumerable.Range(0, 4).Select(d => (Direction)d).FirstOrDefault(d => !InBounds(MoveTo(start, d)));
			// Index 0 holds the entrance and index 1 the goal; GetWalls and LockDoor read them by
			// index.
			SpecialCells.Add(new SpecialCell { Location = start, Orientation = outside, Type = SpecialCellType.Entrance });
			// The first read of EntranceDistance, which the entrance just added makes valid; it
			// stays cached from here on.
			int[,] dist = EntranceDistance;
			List<Point> reachable = ReachableLocations.ToList();
			int farthest = reachable.Max(p => dist[p.X, p.Y]);
			// Throws when no cell but the entrance is reachable.
			if (farthest == 0)
			{
				throw new GenerationException("only the entrance is open");
			}
			Point goal = RNG.SelectOne(reachable.Where(p => dist[p.X, p.Y] == farthest).ToList());
			SpecialCells.Add(new SpecialCell { Location = goal, Type = singleExit ? SpecialCellType.Artifact : SpecialCellType.Exit });

			// Objects stay at least two steps from the entrance and off the goal; the shuffle
			// makes the taking below random.
			List<Point> free = reachable.Where(p => dist[p.X, p.Y] >= 2 && p != goal).ToList();
			RandomEx.Shuffle(RNG.Instance, free);
			// Filled in this order, each from the front of the shuffled list; the three treasure
			// kinds get Quality 0, 1 and 2, traps and monsters 0.
			int[] counts = { distribution.Treasure, distribution.QualityTreasure, distribution.SpecialTreasure, distribution.TrapCount, distribution.MonsterCount };
			SpecialCellType[] types = { SpecialCellType.Treasure, SpecialCellType.Treasure, SpecialCellType.Treasure, SpecialCellType.Trap, SpecialCellType.Monster };
			for (int i = 0; i < counts.Length; ++i)
			{
				for (int n = 0; n < counts[i]; ++n)
				{
					if (free.Count == 0)
					{
						throw new GenerationException("no room for the " + types[i] + " cells");
					}
					SpecialCells.Add(new SpecialCell { Location = free[0], Quality = i < 3 ? i : 0, Type = types[i] });
					free.RemoveAt(0);
				}
			}
			for (int room = 1; room <= m_roomCount; ++room)
			{
				// The first remaining free cell of each room, in shuffled order, gets its misc
				// object; a room with none left gets nothing.
				int k = free.FindIndex(p => m_room[p.X, p.Y] == room);
				if (k >= 0)
				{
					SpecialCells.Add(new SpecialCell { Location = free[k], Type = SpecialCellType.Misc });
					free.RemoveAt(k);
				}
			}
			// Added last so the entrance and goal keep indices 0 and 1.
			SpecialCells.AddRange(m_archways);
		}

		// Locks a door on a bridge of the graph that cuts the entrance off from the goal; the key is on the entrance side
		private void LockDoor(int baseTriggerId)
		{
			Point entrance = SpecialCells[0].Location;
			Point goal = SpecialCells[1].Location;
			// Keys avoid every object cell, the entrance and goal included.
			List<Point> taken = Occupied();
			List<KeyValuePair<MapGraph.MapNode, List<Point>>> choices = new List<KeyValuePair<MapGraph.MapNode, List<Point>>>();
			foreach (MapGraph.MapNode door in Graph.FindBridges())
			{
				// A bridge door counts only when shutting it leaves the goal unreachable from the
				// entrance and some free cell is still reachable for the key.
				int[,] dist = Distances(new[] { entrance }, door.Points[0], door.Points[1]);
				List<Point> keys = AllPoints().Where(p => dist[p.X, p.Y] >= 0 && !taken.Contains(p)).ToList();
				if (dist[goal.X, goal.Y] < 0 && keys.Count > 0)
					choices.Add(new KeyValuePair<MapGraph.MapNode, List<Point>>(door, keys));
			}
			// With no such door the floor gets no lock.
			if (choices.Count == 0)
				return;
			KeyValuePair<MapGraph.MapNode, List<Point>> choice = RNG.SelectOne(choices);
			Point key = RNG.SelectOne(choice.Value);
			// A key cell with a wall that is not a door gets a wall switch facing the first such
			// wall; otherwise WallOrientation stays the default Direction.
			List<Direction> walls = PlainWalls(key).ToList();
			// Triggers count on from baseTriggerId by the locks already listed; on a Generate
			// floor this is the first, giving baseTriggerId + 1.
			LockedDoors.Add(new LockedDoor
			{
				P0 = choice.Key.Points[0],
				P1 = choice.Key.Points[1],
				Key = key,
				Trigger = baseTriggerId + LockedDoors.Count + 1,
				WallSwitch = walls.Count > 0,
				WallOrientation = walls.FirstOrDefault()
			});
		}

		/// <summary>
		/// Corner c lies between directions c and c+1 modulo 4, so corner 3 joins direction 3 and
		/// direction 0; only reachable cells are tested.
		/// </summary>
		private List<CornerWall> CornerWalls(Func<Point, Direction, Direction, bool> test)
		{
			List<CornerWall> corners = new List<CornerWall>();
			foreach (Point p in ReachableLocations)
			{
				for (int c = 0; c < 4; ++c)
				{
					if (test(p, (Direction)c, (Direction)((c + 1) % 4)))
						corners.Add(new CornerWall { Location = p, Corner = c });
				}
			}
			return corners;
		}
	}
}
