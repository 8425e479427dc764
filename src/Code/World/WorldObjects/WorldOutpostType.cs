/// <summary>
/// A town type used for outposts, with no fields of its own.
/// </summary>
public class WorldOutpostType : WorldTownType
{
}
