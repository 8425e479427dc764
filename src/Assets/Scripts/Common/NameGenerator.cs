/// <summary>
/// Builds a name by joining one entry that FromArray takes from each of two lists: towns and
/// outposts get a prefix and a suffix from the place lists, player characters a first and a last
/// syllable, and other world objects their type's name.
/// </summary>
public static class NameGenerator
{
	static readonly string[] s_firstSyllables = { "Al", "Bel", "Cor", "Dar", "El", "Fen", "Gar", "Hal", "Is", "Jor", "Kel", "Lor", "Mar", "Nor", "Or", "Per", "Ran", "Sel", "Tor", "Ul", "Val", "Wil", "Yor", "Zan" };
	static readonly string[] s_lastSyllables = { "an", "ar", "en", "eth", "ic", "in", "is", "o", "or", "os", "red", "ric", "wyn", "ys" };
	static readonly string[] s_placePrefixes = { "Ash", "Black", "Bright", "Cold", "Deep", "East", "Elder", "Fair", "Gold", "Green", "High", "Iron", "Long", "Mill", "North", "Oak", "Raven", "Red", "Silver", "Stone", "Thorn", "West", "White", "Wolf" };
	static readonly string[] s_placeSuffixes = { "bridge", "brook", "burg", "dale", "fall", "field", "ford", "gate", "hall", "haven", "hold", "moor", "port", "stead", "vale", "wick", "wood" };

	public static string GenerateName(WorldObjectType type)
	{
		switch(type.BaseType)
		{
		case WorldObjectBaseType.Town:
		case WorldObjectBaseType.Outpost:
			return s_placePrefixes.FromArray() + s_placeSuffixes.FromArray();
		// Every other base type falls back to the type's own name, so objects of one type share
		// it.
		default:
			return type.Name;
		}
	}

	public static string GeneratePlayerName()
	{
		return s_firstSyllables.FromArray() + s_lastSyllables.FromArray();
	}
}
