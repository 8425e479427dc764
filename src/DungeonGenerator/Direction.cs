/*
 * Generator directions in clockwise order North, East, South, West, with values 0 to 3.
 */
namespace DungeonGenerator
{
	public enum Direction
	{
		North,
		East,
		South,
		West
    }
}
