/// <summary>
/// These values differ from EquipmentSlots, for example Accessory is 4 here and 6 there, so a cast
/// between the two maps to the wrong slot.
/// </summary>
public enum EquipmentType
{
	Head, //1 slot
	Torso, //1 slot
	Hands, //1 slot
	Feet, //1 slot
	Accessory, //1 slot
	Weapon, // 1-slot weapon in right hand, can wear shield to left hand
	Shield, // 2-slot shield
	Weapon2H // 2-slot weapon, no off-hand
}
