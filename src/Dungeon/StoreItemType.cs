/// <summary>
/// Store item categories: none, armor, weapons or accessories.
/// </summary>
public enum StoreItemType
{
    None,
    Armor,
    Weapon,
    Accessories,
}
