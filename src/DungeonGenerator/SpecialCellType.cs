/*
 * Special cell kinds, from entrance and exit to monsters, bosses, archways and artifacts.
 */
namespace DungeonGenerator
{
	public enum SpecialCellType
	{
 		Entrance,
		Exit,
		Treasure,
		Trap,
		Monster,
		Boss,
		Misc,
		Archway,
        Artifact,
	}
}
