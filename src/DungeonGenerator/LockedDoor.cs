/*
 * Generator locked door data: points P0 and P1, a Key point, a Trigger number, a wall switch and
 * its facing.
 */
namespace DungeonGenerator
{
	public struct LockedDoor
	{
		public Point P0;
		public Point P1;
		public Point Key;
		public int Trigger;
		public bool WallSwitch;
		public Direction WallOrientation;
	}
}
