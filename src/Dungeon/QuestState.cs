/// <summary>
/// Idle is 0, so a party whose quest state was never set counts as Idle.
/// </summary>
public enum QuestState
{
    /// <summary>
    /// This party has no mission nor the prospect of getting one
    /// </summary>
    Idle,
    
    /// <summary>
    /// This party has a mission to complete in a specific area, but no quest available
    /// </summary>
    HasMission,
    
    /// <summary>
    /// This party has an active quest
    /// </summary>
    HasQuest,
    
    /// <summary>
    /// This party has completed the town's quests at least once
    /// </summary>
    Completed,
}
