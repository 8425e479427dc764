/// <summary>
/// A world monster either wanders or attacks.
/// </summary>
public enum WorldMonsterMode
{
    Wander,
    Attack,
}
