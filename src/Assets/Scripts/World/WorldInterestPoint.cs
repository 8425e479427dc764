/// <summary>
/// A generated point of interest: its map tile and the kind of place that goes there.
/// </summary>
public class WorldInterestPoint
{
    public Point Location;
    public WorldInterestPointType Type;
}
