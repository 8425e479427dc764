using System;
using System.Collections.Generic;
using System.Linq;

namespace DungeonGenerator
{
	public class Map
	{
		private Cell[,] m_cells;

		public int Width { get; private set; }
		public int Height { get; private set; }
		public MapGraph Graph { get; private set; }
		public List<SpecialCell> SpecialCells { get; private set; }
		public List<LockedDoor> LockedDoors { get; private set; }

		public Cell this[Point p]
		{
			get { return m_cells[p.X, p.Y]; }
		}

		public IEnumerable<Point> ReachableLocations
		{
			get
			{
				List<Point> reached = SpecialCells.Where(sc => sc.Type == SpecialCellType.Entrance).Select(sc => sc.Location).ToList();
				HashSet<Point> seen = new HashSet<Point>(reached);
				for (int i = 0; i < reached.Count; ++i)
				{
					foreach (Point n in Neighbours(reached[i]))
					{
						Direction d = GetDirection(reached[i], n);
						if ((!this[reached[i]].HasWall(d) || this[reached[i]].HasDoor(d)) && seen.Add(n))
						{
							reached.Add(n);
						}
					}
				}
				return reached;
			}
		}

		public static Map Generate(int width, int height, int seed, DungeonGenerationSettings settings, DungeonFloorSettings floorSettings, DungeonObjectDistribution distribution, bool forceStart, Point startLocation)
		{
			throw new NotImplementedException();
		}

		public static Map GenerateBossFloor(int numTowers, int size, SpecialCellType bossType)
		{
			throw new NotImplementedException();
		}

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
			return (Direction)(((int)d + 2) % 4);
		}

		public List<Wall> GetWalls(int floor)
		{
			throw new NotImplementedException();
		}

		public List<CornerWall> GetCorners()
		{
			throw new NotImplementedException();
		}

		public List<CornerWall> GetCaps()
		{
			throw new NotImplementedException();
		}

		public List<Point> GetClutterLocations()
		{
			throw new NotImplementedException();
		}

		public bool IsPointReachable(Point p)
		{
			return ReachableLocations.Contains(p);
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
			throw new NotImplementedException();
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
			return Neighbours(p).Where(n => !this[p].HasWall(GetDirection(p, n))).ToList();
		}
	}
}
