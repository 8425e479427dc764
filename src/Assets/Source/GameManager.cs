/// <summary>
/// Layer numbers the game uses for items (9) and creatures (10).
/// </summary>
public static class GameManager
{
	public enum Layers
	{
		Item = 9,
		Creature = 10,
	}
}
