/*
 * A generator corner wall: a grid location and an integer corner number.
 */
namespace DungeonGenerator
{
	public struct CornerWall
	{
		public Point Location;
		public int Corner;
	}
}
