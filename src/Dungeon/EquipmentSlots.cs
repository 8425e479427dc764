/// <summary>
/// Worn slots, one per body place plus two hands; Count has the value seven.
/// </summary>
public enum EquipmentSlots
{
	Head,
	Torso,
	Hands,
	Feet,
	MainHand,
	OffHand,
	Accessory,
	Count
}
