/// <summary>
/// Inventory screen tabs; Count has the value two, the number of tabs.
/// </summary>
public enum InventoryTab
{
    Stats,
    Equip,
    Count
}
