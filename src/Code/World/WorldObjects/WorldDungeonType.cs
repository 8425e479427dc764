/// <summary>
/// World object type for dungeons: style, mission, spawn rate and cap, clear time and difficulty
/// adjustment.
/// </summary>
public class WorldDungeonType : WorldObjectType
{
    public DungeonStyle Style;
    public MissionType Mission;
    public int SpawnRate;
    public int SpawnMax;
    public int ClearTime;
    public int DifficultyAdjustment;
}
