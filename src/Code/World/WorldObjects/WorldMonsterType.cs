/// <summary>
/// World object type for monsters, adding a DungeonStyle.
/// </summary>
public class WorldMonsterType : WorldObjectType
{
    public DungeonStyle DungeonStyle;
}
