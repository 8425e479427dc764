/// <summary>
/// World object type for treasure, holding the resources it contains.
/// </summary>
public class WorldTreasureType : WorldObjectType
{
    public TownResources[] Contents;
}
