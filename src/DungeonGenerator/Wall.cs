/*
 * A generator wall: a location, the side it faces, and whether it holds a door.
 */
namespace DungeonGenerator
{
	public struct Wall
	{
		public Point Location;
		public Direction Orientation;
		public bool Door;
	}
}
