/*
 * Builds the battle item menu from the inventory. Start keeps only usable items whose skill type
 * shares a flag with ItemFilter. Columns format and draw their own cells, and CanSelect asks the
 * item's skill whether it can execute.
 */
using System.Collections.Generic;
using System.Linq;

public class BattleItemUI : BattleMenuUI<Item>
{
    public SkillType ItemFilter = SkillType.Combat;

    protected void Start()
    {
        base.Start();

        // The test is a bitwise AND, so an item passes if any flag of its skill type is also set
        // in ItemFilter.
        var result = from i in Game.Inventory
                     where i is UsableItem
                        && 0 != (ItemFilter & (i as UsableItem).Skill.Type)
                     select i;
        m_items = result.ToList();
    }

    protected override bool CanSelect(Item item)
    {
        var castingItem = item as UsableItem;
        if (null != castingItem)
        {
            return castingItem.Skill.CanExecute(null);
        }

        // Items that are not UsableItem are always selectable.
        return true;
    }

    protected override void OnColumnSelected(HeaderColumn column)
    {
    }

    protected override string FormatColumn(HeaderColumn column, Item item)
    {
        return column.Format(item);
    }

    protected override TextureAtlasEntry GetIcon(HeaderColumn column, Item item)
    {
        return column.Icon(item);
    }
}
