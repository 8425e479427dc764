/// <summary>
/// Store building for temples; both constructors just forward to BuildingStore.
/// </summary>
public class BuildingTemple : BuildingStore
{
	public BuildingTemple()
	{
	}
	
	public BuildingTemple(Town town, StoreBuildingType type) : base(town, type)
	{
	}
}
