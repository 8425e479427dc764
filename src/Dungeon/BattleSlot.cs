/// <summary>
/// A battle place made of a row, side flags and a SingleRow switch.
/// </summary>
public struct BattleSlot
{
    public bool SingleRow;
    public BattleRow Row;
    public BattlePosition Position;
}
