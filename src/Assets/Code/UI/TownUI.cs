using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Rebuilds the town's lots each time the game mode changes, and draws the resources, the World
/// button, the parties in town and the heroes.
/// </summary>
public class TownUI : MonoBehaviour
{
    public Vector3[] LotLocation;
    public float LotSpacing = 3.0f;
    public Transform PartyInventoryUI;

    private Building m_selected;
    private List<Character> m_picked = new List<Character>();

    public Town Town { get; set; }

    void GameModeChanged()
    {
        // Every lot object is removed and any building selection or hero picks are dropped, so a
        // town screen never outlives the mode.
        foreach (Transform t in transform)
            Destroy(t.gameObject);
        m_selected = null;
        m_picked.Clear();

        if (Game.CurrentMode != GameMode.Town)
            return;

        // With no town set, the world's first town is shown.
        if (Town == null)
            Town = Game.World.Towns.First();

        // the town type's lot layout, on the ground plane under the town camera
        LotLocation = Array.ConvertAll(Town.TownType.LotPositions, p => new Vector3(p.x, 0, p.y) * LotSpacing);
        // Building i stands on lot i, so the town type needs at least as many lot positions as
        // there are buildings. A null slot stays an empty lot.
        for (int i = 0; i < Town.Buildings.Count; ++i)
        {
            if (Town.Buildings[i] != null)
                InstantiateBuilding(Town.Buildings[i], LotLocation[i]);
        }

        // back from an adventure started in a building's dialog: that dialog is still open
        enabled = UIManager.CurrentDialog == null;
    }

    public void BuildingSelected(Building building)
    {
        // Clicks on a lot are ignored while this is disabled, for example while a party's
        // inventory is open.
        if (enabled)
            m_selected = building;
    }

    public bool UpgradeBuilding(Building building)
    {
        if (!building.CanUpgrade())
            return false;

        Town.UpgradeBuilding(building);
        // The lot is rebuilt at the same position, which replaces the old level's object.
        InstantiateBuilding(building, LotLocation[Town.Buildings.IndexOf(building)]);
        return true;
    }

    public void InstantiateBuilding(Building building, Vector3 location)
    {
        // Only an exact position match is removed. That holds because every lot is placed from the
        // same LotLocation values. Destroy takes effect at the end of the frame.
        foreach (Transform t in transform)
        {
            if (t.localPosition.Equals(location))
                Destroy(t.gameObject);
        }

        GameObject lot = new GameObject(building.Type.Name + " Lv" + building.Level);
        lot.transform.parent = transform;
        lot.transform.localPosition = location;
        lot.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
        lot.AddComponent<BuildingUI>().Building = building;
    }

    void ShowPartyInventory(WorldParty party)
    {
        // A disabled MonoBehaviour gets no OnGUI, so the town screen stays hidden until OnDone
        // sets it enabled again.
        enabled = false;
        Transform inventory = Instantiate(PartyInventoryUI) as Transform;
        WorldPartyInventoryUI ui = inventory.GetComponent<WorldPartyInventoryUI>();
        ui.Party = party;
        ui.Options = new[] { "Disband" };
        ui.OnDone = result =>
        {
            enabled = true;
            if (result == "Disband")
                Game.World.DisassembleParty(party, Town);
        };
    }

    void OnGUI()
    {
        GameUI.Setup();
        GameUI.ShowWorldResources();

        if (m_selected != null)
        {
            // While a building is selected it draws its own screen and nothing else here is drawn.
            // It is cleared once OnSelected returns true.
            if (m_selected.OnSelected(this))
                m_selected = null;
            return;
        }

        // under the resources, clear of the lots and of the town button's place on the world screen
        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, 28f, "World"))
        {
            Game.SetMode(GameMode.World);
            return;
        }

        // the parties in town, as on the world screen: a click shows the party's inventory
        float left = GameUI.ButtonSpacing;
        foreach (WorldParty party in Game.World.FindParties(Town.Position))
        {
            if (GameUI.DrawProfile(party.Party.Leader as Character, left, GameUI.ScreenHeight - GameUI.ButtonSpacing - GameUI.ProfileHeight, GameUI.ProfileButtonMode.Normal | GameUI.ProfileButtonMode.NoText, true, party.BackgroundImage))
            {
                ShowPartyInventory(party);
                return;
            }
            left += GameUI.ProfileWidth + GameUI.ButtonSpacing;
        }

        // the town's heroes above them, down the left side, clear of the lots and of the town button's place:
        // a click picks a hero for a new party
        Character[] heroes = Town.Heroes.Where(h => h != null).ToArray();
        for (int i = 0; i < heroes.Length; ++i)
        {
            bool picked = m_picked.Contains(heroes[i]);
            // Heroes go in columns of three, starting one row down from the top. For example, i =
            // 4 is column 1, row 2.
            if (GameUI.DrawProfile(heroes[i], GameUI.ButtonSpacing + i / 3 * (GameUI.ProfileWidth + GameUI.ButtonSpacing), GameUI.ButtonSpacing + (1 + i % 3) * (GameUI.ProfileHeight + GameUI.ButtonSpacing), picked ? GameUI.ProfileButtonMode.Normal : GameUI.ProfileButtonMode.NormalDark))
            {
                if (picked)
                    m_picked.Remove(heroes[i]);
                else if (m_picked.Count < 6)
                    m_picked.Add(heroes[i]);
                // The list has changed, so this pass stops here.
                return;
            }
        }

        // the picked heroes leave the town as a new party, which needs one living hero and one of the six party icons
        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, 28f + GameUI.ButtonHeight + GameUI.ButtonSpacing, "Party", m_picked.Any(h => h.Status == CreatureStatus.Alive) && Game.World.Parties.Count < 6))
        {
            Party party = new Party(6);
            foreach (Character hero in m_picked)
            {
                // The slot is set to null rather than removed, so the other heroes keep their
                // indices. This is why the heroes are filtered for null above.
                Town.Heroes[Town.Heroes.IndexOf(hero)] = null;
                party.AddToParty(hero);
            }
            Game.World.AssembleParty(party, Town.Position);
            m_picked.Clear();
        }
    }
}
