using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The party panel: the members' profiles along the bottom, the mode buttons on the right and, in the Inventory,
// Item and Skill modes, the selected member's stats and equipment, the usable items or the member's skills.
public class PlayerHud : MonoBehaviour
{
    /// <summary>
    /// OnPlayerSelected and OnSelectionCancel are called without a null check, so they must be set
    /// whenever Mode is SelectPlayer or Target.
    /// </summary>
    public Action<Creature> OnPlayerSelected;
    public Func<Creature, bool> CanPlayerSelect;
    public Action OnSelectionCancel;
    public Action OnDone;

    public Party Party { get; set; }
    public PlayerHudMode Mode { get; set; }

    static readonly Rect s_contentRect = new Rect(4, 4, 268, 188);
    static readonly HeaderColumn[] s_itemColumns = { new HeaderColumn { Name = "Item", Width = 180 }, new HeaderColumn { Name = "ATK", Width = 40 }, new HeaderColumn { Name = "DEF", Width = 40 } };
    static readonly HeaderColumn[] s_skillColumns = { new HeaderColumn { Name = "Skill", Width = 200 }, new HeaderColumn { Name = "MP", Width = 60 } };

    Character m_selected;
    InventoryTab m_tab;
    /// <summary>
    /// m_firstItem is the list's scroll position; m_selectedItem is the highlighted row, or -1 for
    /// none.
    /// </summary>
    int m_firstItem;
    int m_selectedItem = -1;
    Skill m_skill;
    PlayerHudMode m_returnMode;

    float ButtonsLeft { get { return GameUI.ScreenWidth - GameUI.ButtonSpacing - GameUI.ButtonWidth; } }

    // While a battle runs the members stand in two columns at the screen's sides, rows from the top (as BattleSkillUI
    // draws the executor's profile), clear of the battle's buttons along the bottom; Cancel moves to the bottom right.
    bool InBattle { get { return Game.CurrentMode == GameMode.Adventure && GameObject.Find("AdventureManager").GetComponent<TurnManager>().Mode == TurnManager.TurnModes.Battle; } }

    // Skills and items usable here: world skills on the world map, adventure skills elsewhere; none that target enemies.
    bool IsUsable(Skill s)
    {
        SkillType where = Game.CurrentMode == GameMode.World ? SkillType.World : SkillType.Adventure;
        // Type and Targeting are flag sets: the skill needs this mode's flag and no Enemy flag.
        return (s.Type & where) != 0 && (s.Targeting & SkillTargetingMode.Enemy) == 0 && !(s is PassiveSkill);
    }

    void OnGUI()
    {
        if (Party == null) // a dungeon built with no party (the randomizer's)
            return;
        GameUI.Setup();
        // If the selected member is gone or no longer active, the leader is selected instead.
        if (m_selected == null || !Party.ActiveMembers.Contains(m_selected))
            m_selected = Party.Leader as Character;

        // In an adventure the menu and the controls are off while a dialog is open or a battle runs (it has its own menus).
        bool menu = Mode == PlayerHudMode.Default && !((Game.CurrentMode == GameMode.Adventure && UIManager.CurrentDialog != null) || InBattle);
        bool controls = menu && Game.CurrentMode == GameMode.Adventure;
        DrawProfiles(controls);

        switch (Mode)
        {
            case PlayerHudMode.Default:
                if (menu)
                    DrawMenu();
                if (controls)
                    DrawDungeonControls();
                break;
            case PlayerHudMode.Inventory:
                DrawInventory();
                break;
            case PlayerHudMode.Item:
                // Items are checked and used with no executor, so CanExecute gets null.
                List<Item> items = Game.Inventory.Where(i => i is UsableItem && IsUsable(((UsableItem)i).Skill)).ToList();
                GameUIEx.DrawInventory(s_contentRect, s_itemColumns, items, ref m_firstItem, m_selectedItem, null, i => m_selectedItem = i,
                    i => ((UsableItem)i).Skill.CanExecute(null), i =>
                    {
                        UseItemSkill skill = ScriptableObject.CreateInstance<UseItemSkill>();
                        skill.Item = (UsableItem)i;
                        BeginUse(skill);
                    });
                break;
            case PlayerHudMode.Skill:
                List<Skill> skills = m_selected.Skills.Where(IsUsable).ToList();
                // The MP column shows the skill's cost and every other column shows its name.
                GameUIEx.DrawList(GameUIEx.ListOptions.Default, s_contentRect, s_skillColumns, (column, s) => column.Name == "MP" ? s.MpCost.ToString() : s.Name, null,
                    skills, ref m_firstItem, m_selectedItem, null, i => m_selectedItem = i, s => s.CanExecute(m_selected), BeginUse);
                break;
        }

        if (Mode == PlayerHudMode.SelectPlayer || Mode == PlayerHudMode.Target)
        {
            // In a battle, Cancel sits at the bottom right, out of the way of the profiles along
            // the top.
            if (GameUI.Button(ButtonsLeft, InBattle ? GameUI.ScreenHeight - GameUI.ButtonSpacing - GameUI.ButtonHeight : GameUI.ButtonSpacing, GameUI.IconTypes.Cancel))
                OnSelectionCancel();
        }
        else if (Mode == PlayerHudMode.Inventory || Mode == PlayerHudMode.Item || Mode == PlayerHudMode.Skill)
        {
            if (GameUI.Button(ButtonsLeft, GameUI.ButtonSpacing, GameUI.IconTypes.Cancel))
                Mode = PlayerHudMode.Default;
        }
        // OK is not drawn while a member is being picked, so only a pick or Cancel ends that mode.
        if (OnDone != null && Mode != PlayerHudMode.SelectPlayer && Mode != PlayerHudMode.Target
            && GameUI.Button(ButtonsLeft, GameUI.ScreenHeight - GameUI.ButtonSpacing - GameUI.ButtonHeight, GameUI.IconTypes.Ok))
        {
            OnDone();
        }
    }

    // While the dungeon controls stand at the bottom right, the members after the fourth stand in a second row above the first, at the left.
    void DrawProfiles(bool twoRows)
    {
        bool selecting = Mode == PlayerHudMode.SelectPlayer || Mode == PlayerHudMode.Target;
        int i = 0;
        foreach (Creature c in Party.Members)
        {
            // With no CanPlayerSelect filter every slot is enabled. With a filter, an empty (null)
            // slot never is.
            bool enabled = Mode != PlayerHudMode.Disable && (!selecting || CanPlayerSelect == null || (c != null && CanPlayerSelect(c)));
            GameUI.ProfileButtonMode opt = selecting || c == m_selected ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.NormalDark;
            // For example, with six members and two rows, i = 5 is in row 1 at position 1.
            int row = twoRows && i >= 4 ? 1 : 0;
            // In battle, even indices stand at the left edge and odd ones at the right, two per
            // row.
            if (InBattle ? GameUI.DrawBattleProfile(c as Character, (i % 2) * (GameUI.ScreenWidth - GameUI.BattleProfileWidth), (i / 2) * GameUI.BattleProfileHeight, enabled)
                : GameUI.DrawProfile(c as Character, GameUI.ButtonSpacing + (i - 4 * row) * (GameUI.ProfileWidth + GameUI.ButtonSpacing),
                    GameUI.ScreenHeight - (row + 1) * (GameUI.ButtonSpacing + GameUI.ProfileHeight), opt, enabled))
            {
                if (selecting)
                    OnPlayerSelected(c);
                else
                    m_selected = (Character)c;
            }
            ++i;
        }
    }

    void DrawMenu()
    {
        // The else-if chain opens at most one mode per frame.
        if (GameUI.Button(ButtonsLeft, GameUI.ButtonSpacing, GameUI.IconTypes.Equipment))
            Open(PlayerHudMode.Inventory);
        else if (GameUI.Button(ButtonsLeft, GameUI.ButtonSpacing * 2 + GameUI.ButtonHeight, GameUI.IconTypes.Item))
            Open(PlayerHudMode.Item);
        else if (GameUI.Button(ButtonsLeft, GameUI.ButtonSpacing * 3 + GameUI.ButtonHeight * 2, GameUI.IconTypes.Skill))
            Open(PlayerHudMode.Skill);
    }

    // In a dungeon: each button is the active party's action for the next turn (PlayerController), the map button shows MapUI.
    void DrawDungeonControls()
    {
        PlayerController pc = GetComponent<PlayerController>();
        float step = GameUI.ButtonWidth + GameUI.ButtonSpacing;
        // (x, y) is the middle button of the pad's bottom row. The other buttons sit one step off
        // on each side and up to three steps above.
        float x = ButtonsLeft - step, y = GameUI.ScreenHeight - step;
        GameUI.Label(GameUI.ButtonSpacing, GameUI.ButtonSpacing, GameObject.Find("AdventureManager").GetComponent<MissionManager>().GetMissionText());
        // A turn of 1 goes left and -1 goes right, matching BlockMoveController.Turn.
        if (DungeonButton(x - step, y - step, GameUI.IconTypes.LeftTurn, KeyCode.A)) pc.ActTurn(1);
        if (DungeonButton(x, y - step, GameUI.IconTypes.Up, KeyCode.W)) pc.ActMove(GridDirection.North);
        if (DungeonButton(x + step, y - step, GameUI.IconTypes.RightTurn, KeyCode.D)) pc.ActTurn(-1);
        if (DungeonButton(x - step, y, GameUI.IconTypes.Left, KeyCode.None)) pc.ActMove(GridDirection.West);
        if (DungeonButton(x, y, GameUI.IconTypes.Down, KeyCode.S)) pc.ActMove(GridDirection.South);
        if (DungeonButton(x + step, y, GameUI.IconTypes.Right, KeyCode.None)) pc.ActMove(GridDirection.East);
        if (DungeonButton(x, y - 2 * step, GameUI.IconTypes.Hourglass, KeyCode.None)) pc.ActIdle();
        if (DungeonButton(x + step, y - 2 * step, GameUI.IconTypes.Map, KeyCode.None)) GetComponent<MapUI>().enabled = !GetComponent<MapUI>().enabled;
        if (GameUI.Button(x - step, y - 2 * step, GameUI.IconTypes.Settings)) UIManager.ShowDialog(UIManager.Instance.GameMenu);
        // Several parties in the dungeon: Swap hands the controls to the next party that can act.
        if (Dungeon.Instance.Players.Count(t => t.GetComponent<PlayerController>().enabled) > 1 && DungeonButton(x, y - 3 * step, GameUI.IconTypes.Swap, KeyCode.None))
            GameObject.Find("AdventureManager").GetComponent<TurnManager>().FocusNextPlayer(transform);
    }

    static bool DungeonButton(float x, float y, GameUI.IconTypes icon, KeyCode key)
    {
        return GameUI.Button(x, y, GameUI.CreateButtonInfo(icon.ToString(), icon, key), GameUI.ButtonOptions.Normal);
    }

    void Open(PlayerHudMode mode)
    {
        Mode = mode;
        // Each mode opens at the top of its list, with nothing selected.
        m_firstItem = 0;
        m_selectedItem = -1;
    }

    // The selected member's stats, or its equipment and the party's items it can put on (a second click equips one).
    void DrawInventory()
    {
        float x = s_contentRect.x, y = s_contentRect.y;
        for (InventoryTab tab = InventoryTab.Stats; tab < InventoryTab.Count; ++tab)
        {
            if (GameUI.Button(x + (int)tab * (GameUI.ButtonWidth + GameUI.ButtonSpacing), y, tab.ToString(), tab != m_tab))
                m_tab = tab;
        }
        y += GameUI.ButtonHeight + GameUI.ButtonSpacing;

        Character c = m_selected;
        if (m_tab == InventoryTab.Stats)
        {
            GameUI.Label(x, y, c.Name + "  " + c.ClassName + " Lv " + c.Level + "  XP " + c.XP + "/" + c.NextLevelXP);
            GameUI.Label(x, y + 12, "HP " + c.Stats.HP + "/" + c.Stats.MaxHP + "  MP " + c.Stats.MP + "/" + c.Stats.MaxMP);
            GameUI.Label(x, y + 24, "ATK " + c.Stats.Attack + "  DEF " + c.Stats.Defense + "  EVD " + c.Stats.Dodge);
            // Three attributes per row, 64 apart.
            for (int i = 0; i < (int)Attribute.Count; ++i)
                GameUI.Label(x + (i % 3) * 64, y + 40 + (i / 3) * 12, PlayerInventoryHud.GetAttributeNameShort((Attribute)i) + " " + c.Attributes.GetAttribute((Attribute)i));
            return;
        }

        for (EquipmentSlots slot = EquipmentSlots.Head; slot < EquipmentSlots.Count; ++slot)
        {
            Item item = c.Equipment.GetItem(slot);
            GameUI.Label(x, y + (int)slot * 10, slot + ": " + (item != null ? item.Name : "-"));
        }
        List<Item> items = Game.Inventory.Where(i => i is EquippableItem && ((EquippableItem)i).CanEquip(c, ((EquippableItem)i).GetSlot())).ToList();
        GameUIEx.DrawInventory(new Rect(x, y + 76, s_contentRect.width, s_contentRect.yMax - y - 76), s_itemColumns, items, ref m_firstItem, m_selectedItem, null,
            i => m_selectedItem = i, i => true, i =>
            {
                // The item leaves the party inventory before it is equipped. Anything it replaces
                // is up to EquipItem.
                Game.Inventory.Remove(i);
                c.EquipItem((EquippableItem)i);
                m_selectedItem = -1;
            });
    }

    // A skill (or an item's, through UseItemSkill) used outside a battle: on the whole party, or on the member picked next.
    void BeginUse(Skill skill)
    {
        m_skill = skill;
        m_returnMode = Mode;
        // An item's skill has no executor, so it runs at level 0, and a Self-targeted item still
        // asks for a target.
        Creature executor = skill is UseItemSkill ? null : m_selected;
        if ((skill.Targeting & SkillTargetingMode.All) != 0)
        {
            // All-target skills take every active member that CanTarget accepts; this list may be
            // empty.
            Use(executor, Party.ActiveMembers.Where(skill.CanTarget).ToList());
            return;
        }
        if (skill.Targeting == SkillTargetingMode.Self && executor != null)
        {
            Use(executor, new List<Creature> { executor });
            return;
        }
        Mode = PlayerHudMode.Target;
        CanPlayerSelect = skill.CanTarget;
        OnPlayerSelected = c => Use(executor, new List<Creature> { c });
        OnSelectionCancel = () => EndUse();
    }

    void Use(Creature executor, List<Creature> targets)
    {
        UseItemSkill itemSkill = m_skill as UseItemSkill;
        // The item is used up before its skill runs.
        if (itemSkill != null)
            Game.Inventory.Remove(itemSkill.Item);
        int level = executor != null ? executor.Level : 0;
        m_skill.PreExecute(null, level, executor, targets);
        m_skill.Execute(null, level, executor, targets);
        EndUse();
    }

    void EndUse()
    {
        OnPlayerSelected = null;
        CanPlayerSelect = null;
        OnSelectionCancel = null;
        // The player returns to the mode the use started from, with its list reset.
        Open(m_returnMode);
    }
}
