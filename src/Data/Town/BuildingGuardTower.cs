/// <summary>
/// Plain building for guard towers; both constructors just forward to Building.
/// </summary>
public class BuildingGuardTower : Building
{
	public BuildingGuardTower()
	{
	}
	
	public BuildingGuardTower(Town town, BuildingType type) : base(town, type)
	{
	}
}
