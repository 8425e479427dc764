/*
 * A generator special cell: its location, facing, a Quality value and its SpecialCellType.
 */
namespace DungeonGenerator
{
	public struct SpecialCell
	{
 		public Point Location;
		public Direction Orientation;
		public int Quality;
		public SpecialCellType Type;
	}
}
