/// <summary>
/// Building for stores, created with a StoreBuildingType rather than any BuildingType.
/// </summary>
public class BuildingStore : Building
{
	public BuildingStore()
	{
	}
	
	public BuildingStore(Town town, StoreBuildingType type) : base(town, type)
	{
	}
}
