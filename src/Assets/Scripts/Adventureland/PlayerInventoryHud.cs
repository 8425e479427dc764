/*
 * Shows the selected character's equipment slots as buttons, their stats, and the equippable items
 * in the shared inventory. Clicking a worn item moves it back to the inventory. Choosing an
 * inventory item and confirming it moves it from the inventory onto the character.
 * SelectedCharacter must be set before OnGUI runs, since every part of the drawing reads it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventoryHud : MonoBehaviour
{
    public HeaderColumn[] InventoryColumns;
    public Rect EquipmentArea;
    public Rect StatsArea;
    public Rect InventoryArea;

    private int m_firstItem;
    private int m_selectedItem = -1;

    public Character SelectedCharacter { get; set; }

    /// <summary>
    /// Returns an empty string for any attribute without an abbreviation.
    /// </summary>
    public static string GetAttributeNameShort(Attribute attr)
    {
        switch (attr)
        {
            case Attribute.Strength: return "STR";
            case Attribute.Endurance: return "END";
            case Attribute.Agility: return "AGI";
            case Attribute.Speed: return "SPD";
            case Attribute.Intelligence: return "INT";
            case Attribute.Will: return "WIL";
            default: return string.Empty;
        }
    }

    void OnGUI()
    {
        GameUI.Setup();

        // what the hero wears: a click takes the item off
        float lineHeight = EquipmentArea.height / (int)EquipmentSlots.Count;
        for (int i = 0; i < (int)EquipmentSlots.Count; ++i)
        {
            EquippableItem item = SelectedCharacter.Equipment.GetItem((EquipmentSlots)i);
            Rect r = new Rect(EquipmentArea.x, EquipmentArea.y + i * lineHeight, EquipmentArea.width, lineHeight - 2);
            if (GameUI.Button(r, (EquipmentSlots)i + ": " + (item != null ? item.Name : "-"), item != null))
            {
                Unequip((EquipmentSlots)i);
                // The pass stops right after the change, so nothing else is drawn from the
                // equipment as it was before.
                return;
            }
        }

        CreatureState s = SelectedCharacter.Stats;
        GameUI.Label(StatsArea, SelectedCharacter.Name + "\nHP " + s.MaxHP + " MP " + s.MaxMP + "\nATK " + s.Attack + " DEF " + s.Defense + " EVD " + s.Dodge);

        // the party's equipment: select an item the hero can wear, click it again to put it on
        List<Item> items = Game.Inventory.Items.FindAll(i => i is EquippableItem);
        // The callbacks record the chosen index, test each item against its own slot with
        // CanEquip, and on confirmation equip the item and clear the selection.
        GameUIEx.DrawInventory(InventoryArea, InventoryColumns, items, ref m_firstItem, m_selectedItem, null,
            index => m_selectedItem = index,
            i => ((EquippableItem)i).CanEquip(SelectedCharacter, ((EquippableItem)i).GetSlot()),
            i =>
            {
                Equip((EquippableItem)i);
                m_selectedItem = -1;
            });
    }

    void Equip(EquippableItem item)
    {
        // The item leaves the inventory before the character equips it.
        Game.Inventory.Remove(item);
        SelectedCharacter.EquipItem(item);
    }

    void Unequip(EquipmentSlots slot)
    {
        // Any worn item goes back to the inventory before the slot is cleared; an empty slot is
        // still cleared and the stats recomputed.
        EquippableItem old = SelectedCharacter.Equipment.GetItem(slot);
        if (old != null)
            Game.Inventory.Add(old);
        SelectedCharacter.Equipment.SetItem(slot, null);
        SelectedCharacter.UpdateStats();
    }
}
