/// <summary>
/// Mission goals: Clear, ClearMini, finding the exit, treasure or an artifact, or killing a
/// creature.
/// </summary>
public enum MissionType
{
    Clear,
    ClearMini,
    FindExit,
    FindTreasure,
    FindArtifact,
    KillCreature,
}
