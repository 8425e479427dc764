/// <summary>
/// Dungeon type for mines, adding the mine's resource kind and a description.
/// </summary>
public class WorldMineType : WorldDungeonType
{
    public MineResource MineType;
    public string MineDescription;
}
