/// <summary>
/// The kind of adventure: a dungeon, or one of two solo dungeon kinds, town or world.
/// </summary>
public enum AdventureType
{
    Dungeon,
    SoloDungeonTown,
    SoloDungeonWorld,
}
