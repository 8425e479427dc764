/// <summary>
/// Battle row with None at -1, so Front is 0 and Rear is 1.
/// </summary>
public enum BattleRow
{
	None = -1,
	Front,
	Rear
}
