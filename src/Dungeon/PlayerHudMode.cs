/// <summary>
/// Player HUD states: default, disabled, selecting a player, inventory, item, skill or target.
/// </summary>
public enum PlayerHudMode
{
    Default,
    Disable,
    SelectPlayer,
    Inventory,
    Item,
    Skill,
    Target,
}
