/// <summary>
/// Fountain kinds: one for stats, one for health and one for magic.
/// </summary>
public enum FountainType
{
    Stats,
    Health,
    Magic,
}
