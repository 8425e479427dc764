/// <summary>
/// Order is North, West, South, East, unlike the generator's Direction, so their values differ.
/// </summary>
public enum GridDirection
{
	North,
	West,
	South,
	East,
}
