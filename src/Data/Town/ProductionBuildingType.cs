/// <summary>
/// Building type that adds the resources it produces.
/// </summary>
public class ProductionBuildingType : BuildingType
{
	public TownResources[] Production;
}
