/*
 * Lets a character spend the stat points of a level-up. Setting Character takes the pool from the
 * class and builds an attribute list whose plus and minus columns call IncrementAttribute and
 * DecrementAttribute. Those move single points between the pool and each attribute's Mod. OK turns
 * the Mods into CreatureAttributes and levels the character up. If the XP already covers another
 * level, the dialog starts over with a fresh pool. Otherwise it reports OnDone and closes.
 */
using UnityEngine;

public class LevelUpDialogUI : UIDialog
{
    public HeaderColumn[] AttributeColumns;
    public Rect AttributeArea;

    private Character m_character;
    private PlayerAttributeList m_attributes;
    private int m_points;

    /// <summary>
    /// Setting this resets the allocation. AttributeColumns must be set first, because the setter
    /// passes them to the new list.
    /// </summary>
    public Character Character
    {
        get { return m_character; }
        set
        {
            m_character = value;
            m_points = m_character.Class.StatPoints;
            m_attributes = new PlayerAttributeList(m_character, AttributeColumns);
            m_attributes.OnIncrementAttribute = IncrementAttribute;
            m_attributes.OnDecrementAttribute = DecrementAttribute;
            m_attributes.IconFormatter = AttributeIcons;
        }
    }

    /// <summary>
    /// Together with DecrementAttribute this keeps the sum of all Mods plus m_points equal to
    /// StatPoints. For example, with 3 points, two increments leave Mod 2 and 1 point.
    /// </summary>
    private void IncrementAttribute(ModifiedAttribute attr)
    {
        if (m_points > 0)
        {
            attr.Mod++;
            m_points--;
        }
    }

    /// <summary>
    /// A Mod never drops below 0, so only points given in this dialog can be taken back.
    /// </summary>
    private void DecrementAttribute(ModifiedAttribute attr)
    {
        if (attr.Mod > 0)
        {
            attr.Mod--;
            m_points++;
        }
    }

    /// <summary>
    /// The + icon shows disabled when the pool is empty, and the - icon when this attribute has no
    /// Mod. Other columns get no icon.
    /// </summary>
    private TextureAtlasEntry AttributeIcons(HeaderColumn column, ModifiedAttribute attr)
    {
        if (column.Name == "+")
            return GameUI.FindIcon(m_points > 0 ? GameUI.IconTypes.Plus : GameUI.IconTypes.PlusDisabled);
        if (column.Name == "-")
            return GameUI.FindIcon(attr.Mod > 0 ? GameUI.IconTypes.Minus : GameUI.IconTypes.MinusDisabled);
        return null;
    }

    void OnGUI()
    {
        // in front of the party panel, which shares the screen's lower right
        GUI.depth = -5;
        GameUI.Setup();

        Rect r = GameUI.CenterRect(200, 180);
        GUI.Box(r, string.Empty);
        GameUI.DrawProfile(m_character, r.x + 4, r.y + 4, GameUI.ProfileButtonMode.None);
        GameUI.Label(r.x + 48, r.y + 8, m_character.Name + " reaches level " + (m_character.Level + 1));
        GameUI.Label(r.x + 48, r.y + 24, m_points + " points to spend");

        m_attributes.Show(AttributeArea);

        // every point must be spent before the level is taken
        if (GameUI.Button(r.xMax - GameUI.ButtonWidth - GameUI.ButtonSpacing, r.yMax - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok, 0 == m_points))
        {
            // Each attribute's Mod becomes its raise for this level.
            CreatureAttributes attr = new CreatureAttributes();
            foreach (ModifiedAttribute a in m_attributes.Attributes)
            {
                attr.SetAttribute(a.Attribute, a.Mod);
            }
            m_character.LevelUp(attr);

            // Re-setting Character refills the pool and rebuilds the list, so the next level is
            // spent in the same dialog.
            if (m_character.XP >= m_character.NextLevelXP)
            {
                Character = m_character;
            }
            else
            {
                if (null != OnDone)
                    OnDone();
                Destroy(gameObject);
            }
        }
    }
}
