/// <summary>
/// Kinds of world points of interest, such as towns, towers, mines and forges.
/// </summary>
public enum WorldInterestPointType
{
    Town,
    Tower,
    Mine,
    Interest,
    Treasure,
    Outpost,
    Pillar,
    Forge,
}
