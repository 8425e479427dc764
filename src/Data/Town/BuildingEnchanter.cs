/// <summary>
/// Store building for enchanters; both constructors just forward to BuildingStore.
/// </summary>
public class BuildingEnchanter : BuildingStore
{
	public BuildingEnchanter()
	{
	}
	
	public BuildingEnchanter(Town town, StoreBuildingType type) : base(town, type)
	{
	}
}
