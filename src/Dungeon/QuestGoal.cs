using System;

/// <summary>
/// None is 0, so an unset goal asks for no action; the Return variants add a trip back to the quest
/// giver.
/// </summary>
[Serializable]
public enum QuestGoal
{
	/// <summary>
	/// No actions
	/// </summary>
    None,
    
    /// <summary>
    /// Party needs to complete one task in one dungeon
    /// </summary>
    GoAndDo,
    
    /// <summary>
    /// Party needs to complete one task in a dungeon and return to the quest giver
    /// </summary>
    ReturnAndDo,
    
    /// <summary>
    /// Party needs to go to a given dungeon and explore the first level
    /// </summary>
    GoTo,
    
    /// <summary>
    /// Party needs to go to a given dungeon, explore the first level
    /// and return to the quest giver
    /// </summary>
    ReturnTo,
}
