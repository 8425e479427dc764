/// <summary>
/// Building type for stores, adding nothing to BuildingType.
/// </summary>
public class StoreBuildingType : BuildingType
{
}
