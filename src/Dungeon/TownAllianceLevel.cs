/// <summary>
/// A town's standing, ordered from Hostile at 0 up to Allied at 6.
/// </summary>
public enum TownAllianceLevel
{
	Hostile,
	Hated,
	Disliked,
	Neutral,
	Liked,
	Friendly,
	Allied,
}
