/// <summary>
/// World object type for quests: the texts shown in each situation, the dungeon type involved, the
/// quest type and the reward contents.
/// </summary>
public class WorldQuestType : WorldObjectType
{
    public string TextIdle;
    public string TextHasMission;
    public string TextHasMissionInfo;
    public string TextHasQuest;
    public string TextReward;
    public string TextRewardInfo;
    public WorldObjectType DungeonType;
    public QuestType QuestType;
    public TownResources[] Contents;
}
