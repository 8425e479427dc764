/*
 * Exercises town play by clicks and checks gold, crystal, building levels, heroes and open dialogs
 * after each step. The constructor opens the town screen. Lot finds a lot's BuildingUI by its
 * configured position, and ClickLot projects that position through the camera to click it. From
 * the gold the asserts expect, a new game has 1000 gold, a farm costs 200, an arena 300 and the
 * first hall upgrade 500. Some tests call World and Town methods directly. One sets private
 * MonsterWorldObject fields by reflection to force a monster attack on the next turn.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The town jobs as the start runs them: a new game, the town button, then clicks on the lots and in the dialogs.
public class TownTests : NewGameTest
{
    public TownTests()
    {
        Click(22, 22); // the town button: the view starts on the town, so this click opens it
    }

    /// <summary>
    /// These are looked up on every access, so Lots reflects the current scene and is empty once
    /// the town screen closes.
    /// </summary>
    static TownUI UI { get { return GameObject.Find("TownUI").GetComponent<TownUI>(); } }
    static Town Home { get { return Game.World.Towns.First(); } }
    static int Gold { get { return Game.World.Resources.Gold; } }
    static BuildingUI[] Lots { get { return UI.GetComponentsInChildren<BuildingUI>(); } }

    static BuildingUI Lot(int lot)
    {
        // Single throws unless exactly one lot sits at that position.
        return Lots.Single(l => l.transform.localPosition.Equals(UI.LotLocation[lot]));
    }

    /// <summary>
    /// Hides the base Click, so every click here is followed by two frames that let dialogs open or
    /// close before the next assert.
    /// </summary>
    new static void Click(float x, float y)
    {
        Engine.Click(x, y);
        Engine.Run(2);
    }

    // A click on a lot where the town camera sees it.
    static void ClickLot(int lot)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(UI.LotLocation[lot]);
        // Screen y is flipped because WorldToScreenPoint counts from the bottom edge.
        Click(p.x, Screen.height - p.y);
    }

    // ConstructionUI on an empty lot: `right` clicks on Right from the first constructable type, then Build.
    static void Construct(int lot, int right)
    {
        ClickLot(lot);
        // Following the tests' comments, right counts 0 Arena, 1 Armorsmith, 2 Farm, 3 Golem
        // Factory, 4 Guard Tower.
        for (int i = 0; i < right; i++)
            Click(242, 182);
        Click(160, 182);
    }

    [Fact]
    public void TownButtonOpensTheTownScreenAndWorldLeavesIt()
    {
        Assert.Equal(GameMode.Town, Game.CurrentMode);
        Assert.Same(Home, UI.Town);
        Assert.True(UI.enabled);
        Assert.False(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
        // The lots show the home town's buildings in order, each with a collider that clicks can
        // hit.
        Assert.Equal(Home.Buildings, Lots.Select(l => l.Building));
        Assert.All(Lots, l => Assert.NotNull(l.GetComponent<BoxCollider>()));

        Vector3 camera = Camera.main.transform.position;
        Engine.PressKey(KeyCode.W);
        Engine.Frame();
        // W moves the town camera forward along z.
        Assert.True(Camera.main.transform.position.z > camera.z);

        Click(298, 46);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.False(UI.enabled);
        // Leaving the town disables the UI and also removes the lot objects.
        Assert.Empty(Lots);
        Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
    }

    [Fact]
    public void SelectedBuildingIsUpgradedForItsCost()
    {
        ClickLot(0);
        Click(298, 178); // Upgrade
        Assert.Equal(1, Home.Buildings[0].Level);
        // The first upgrade takes 1000 gold down to 500.
        Assert.Equal(500, Gold);
        Assert.Equal(5, Game.World.Resources.Crystal);
        Assert.Equal("Crystal Hall Lv1", Lot(0).name);
        Click(298, 218); // Ok

        Game.World.Resources.Gold = 1000;
        Construct(2, 0); // Arena, whose dialog holds the tabs: 300
        ClickLot(2);
        Assert.IsType<TabbedBuildingUI>(UIManager.CurrentDialog);
        Click(298, 178);
        Assert.Equal(1, Home.Buildings[2].Level);
        // From 1000 gold reset, the Arena build (300) and its upgrade (500) leave 200; the upgrade
        // also takes 2 crystal.
        Assert.Equal(1000 - 300 - 500, Gold);
        Assert.Equal(5 - 2, Game.World.Resources.Crystal);
        Click(298, 218);
        Assert.Null(UIManager.CurrentDialog);
        Assert.True(UI.enabled);
    }

    [Fact]
    public void ConstructionUIBuildsTheChosenTypeOnTheLot()
    {
        ClickLot(2);
        Assert.IsType<ConstructionUI>(UIManager.CurrentDialog);
        // The town UI stays disabled while a building dialog is open and is enabled again once it
        // closes.
        Assert.False(UI.enabled);
        Click(242, 182); // Right: Arena -> Armorsmith
        Click(242, 182); // Right: -> Farm
        Click(160, 182); // Build

        Building farm = Home.Buildings[2];
        Assert.IsType<BuildingProducer>(farm);
        Assert.Equal("Farm", farm.Type.Name);
        Assert.Equal(800, Gold);
        // The farm sets the town's world icon at Proxies[1] to the cottage animation.
        Assert.Equal(FlowController.Instance.WorldTextures.FindAnimationIndex("cottage"), Home.Proxies[1].WorldIcon);
        Assert.Same(farm, Lot(2).Building);
        Assert.Null(UIManager.CurrentDialog);
        Assert.True(UI.enabled);
    }

    [Fact]
    public void FarmDialogAndTheTownTurn()
    {
        Construct(2, 2); // Farm: 200
        Construct(3, 4); // Guard Tower, upkeep 20: 300
        ClickLot(2);
        FarmUI farmUI = GameObject.Find("FarmUI(Clone)").GetComponent<FarmUI>();
        // The text is compared exactly, trailing newline included.
        Assert.Equal("This buildng produces 50 Gold\n", farmUI.GetDescription());
        Assert.False(UI.enabled);
        Click(298, 218); // Ok
        Assert.Null(GameObject.Find("FarmUI(Clone)"));
        Assert.True(UI.enabled);

        Click(298, 46);
        // Engine.Click with 60 frames, not the local Click, gives the turn time to finish.
        Engine.Click(298, 218); // end turn
        Engine.Run(60);
        Assert.Equal(1, Game.World.Turn);
        // 500 left after the farm and tower, plus 50 from the farm, plus the town's 100 per turn
        // (seen as 1000 to 1100 below), minus 20 upkeep makes 630.
        Assert.Equal(500 + 50 + 100 - 20, Gold);

        BuildingTownHall hall = (BuildingTownHall)Home.Buildings[0];
        var recruits = hall.Recruits;
        // Turns 2 to 4 keep the same recruit list; the next turn replaces it with a list of two.
        for (int turn = 2; turn <= 4; turn++)
            Game.World.NextTurn();
        Assert.Same(recruits, hall.Recruits);
        Game.World.NextTurn();
        Assert.NotSame(recruits, hall.Recruits);
        Assert.Equal(2, hall.Recruits.Count);
    }

    [Fact]
    public void GolemFactoryBuildsAGolemAndRecruitsItForItsCost()
    {
        Construct(2, 3); // Golem Factory
        ClickLot(2);
        GolemFactoryUI factory = (GolemFactoryUI)UIManager.CurrentDialog;
        Click(111, 96);  // STR +
        Click(111, 96);  // STR +
        // MaxHP is read after the strength clicks, so only the HP click's +1 is measured.
        int hp = factory.Character.BaseStats.MaxHP;
        Click(227, 96);  // HP +
        Assert.Equal(hp + 1, factory.Character.BaseStats.MaxHP);
        Click(214, 174); // Level +
        Click(80, 64);   // Skills tab
        Click(180, 96);  // Toughness: select
        Click(180, 96);  // and teach
        Character golem = factory.Character;
        Assert.Equal(2, golem.Level);
        Assert.Equal(3, golem.BaseAttributes.GetAttribute(Attribute.Strength));
        Assert.Equal("Golem", golem.Class.Name);
        Assert.Contains(golem.Skills, s => s.Name == "Toughness");

        int recruited = Game.Stats.HerosRecruited;
        Click(298, 138); // Recruit
        Assert.Equal(new[] { golem }, Home.Heroes);
        // 1000 - 880 leaves 120 gold.
        Assert.Equal(1000 - (2 * 300 + 2 * 20 + 20 + 200), Gold);
        Assert.Equal(recruited + 1, Game.Stats.HerosRecruited);
        Assert.NotSame(golem, factory.Character);
        Click(298, 138); // the next golem costs 300: not affordable
        Assert.Single(Home.Heroes);
    }

    [Fact]
    public void TownHallHiresTheSelectedRecruitIntoTheTownsHeroes()
    {
        BuildingTownHall hall = (BuildingTownHall)Home.Buildings[0];
        Character first = hall.Recruits[0], second = hall.Recruits[1];
        // A null hero slot lets the test check that a hire fills it before anything is appended.
        Home.Heroes.Add(null);
        ClickLot(0);
        Assert.IsType<PlayerRecruitUI>(UIManager.CurrentDialog);
        int recruited = Game.Stats.HerosRecruited;
        Click(298, 138); // Recruit: nobody selected
        // Recruiting with nobody selected changes nothing.
        Assert.Equal(new[] { first, second }, hall.Recruits);

        Click(26, 26);   // the first recruit
        Click(298, 138); // Recruit: into the empty slot
        Assert.Equal(new[] { second }, hall.Recruits);
        Assert.Equal(new[] { first }, Home.Heroes);
        Assert.Equal(recruited + 1, Game.Stats.HerosRecruited);
        Click(26, 26);
        Click(298, 138); // then appended
        Assert.Empty(hall.Recruits);
        Assert.Equal(new[] { first, second }, Home.Heroes);
        Click(298, 218); // Ok
        Assert.True(UI.enabled);
    }

    [Fact]
    public void APartyInTownBreaksUpIntoTheTownsHeroes()
    {
        WorldParty party = Game.World.Parties.Single();
        Creature[] members = party.Party.ActiveMembers.ToArray();
        Click(24, 216);  // the party in town: its inventory
        Click(218, 18);  // Disband
        Assert.Empty(Game.World.Parties);
        // Disbanding removes the party from the world and adds its members to the town's heroes in
        // party order.
        Assert.Equal(members, Home.Heroes);
        Assert.Null(GameObject.Find("PartyInventoryUI(Clone)"));
        Assert.True(UI.enabled);
    }

    [Fact]
    public void TheTownsHeroesFormASecondPartyThatMovesOnTheWorldMap()
    {
        ClassManager classes = ClassManager.Instance;
        Character dead = Character.CreatePlayer(classes.FindClass("Fighter"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male"));
        Character living = Character.CreatePlayer(classes.FindClass("Mage"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male"));
        // With 0 HP the fighter is dead: a party made only of him is refused, but one that adds
        // the living mage forms and keeps both.
        dead.Stats.HP = 0;
        Home.Heroes.AddRange(new[] { dead, living });
        Click(24, 68);   // the first hero in town
        Click(298, 86);  // Party: none of the picked heroes lives
        Assert.Single(Game.World.Parties);
        Click(24, 112);  // the second
        Click(298, 86);  // Party
        WorldParty formed = Game.World.Parties[1];
        // The new party has six member slots filled in pick order, and the town's hero slots
        // become null rather than being removed.
        Assert.Equal(new Creature[] { dead, living, null, null, null, null }, formed.Party.Members);
        Assert.Equal(new Character[] { null, null }, Home.Heroes);
        Assert.Equal(Home.Position, formed.Position);

        Click(298, 46);  // World
        Click(68, 216);  // the second party
        Point dest = Home.Position + new Point(0, 2); // two rows down
        RouteTo(dest);
        // Only the selected second party moves; the first stays at home.
        Assert.Equal(dest, formed.Position);
        Assert.Equal(Home.Position, Game.World.Parties[0].Position);
    }

    [Fact]
    public void MonsterAttackLowersAllianceAndDamagesTheTown()
    {
        CapturableTown outpost = Game.World.Towns.OfType<CapturableTown>().First();
        Assert.True(outpost.Interact()); // a look from afar does not win it over
        Assert.False(outpost.Owned);
        outpost.BeginInteraction(Game.World.Parties[0]);
        Assert.True(outpost.Interact()); // a party's visit does
        Assert.True(outpost.Owned);
        for (int i = 1; i < outpost.Buildings.Count; i++)
            outpost.ConstructBuilding(BuildingType.FindType("Guard Tower"), i).Level = 1;

        // The monster goes on the first free tile next to the outpost.
        Point p = Game.World.Terrain.Neighbours(outpost.Position).First(n => Game.World.FindObject(n) == null);
        MonsterWorldObject monster = (MonsterWorldObject)WorldObject.CreateObject(WorldObjectType.FindType("Monster"), p);
        monster.Level = 2;
        Game.World.AddObject(monster);
        FieldInfo[] f = typeof(MonsterWorldObject).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
        // Reflection puts the monster straight into attack mode against the outpost with its
        // counter at 0, so the next turn carries out the attack.
        f.Single(x => x.Name == "m_mode").SetValue(monster, WorldMonsterMode.Attack);
        f.Single(x => x.Name == "m_target").SetValue(monster, outpost.Position);
        f.Single(x => x.Name == "m_counter").SetValue(monster, 0);
        int alliance = outpost.Alliance;

        Game.World.NextTurn();
        Assert.False(monster.Alive);
        // For this level 2 monster the alliance falls by 2 * 2 + 10 = 14.
        Assert.Equal(alliance - 2 * 2 - 10, outpost.Alliance);
        bool damaged = outpost.Buildings.Skip(1).Any(b => b.Level == 0);
        // The attack either drops a guard tower to level 0 or destroys gold, and the expected
        // message follows whichever happened.
        Assert.Contains(MessageLog.Messages, m => m.Text == (damaged ? "Guard Tower was damaged" : "Monsters have destroyed 2500 gold"));
    }

    [Fact]
    public void PartyInventoryEquipsAndUnequipsItems()
    {
        Click(24, 216); // the party in town
        PlayerInventoryHud hud = GameObject.Find("PartyInventoryUI(Clone)").GetComponent<PlayerInventoryHud>();
        Character fighter = (Character)Game.World.Parties[0].Party.Leader;
        // The inventory opens with the party leader selected.
        Assert.Same(fighter, hud.SelectedCharacter);
        Assert.False(UI.enabled);
        EquippableItem sword = fighter.Equipment.MainHand;
        int attack = fighter.Stats.Attack;

        Click(100, 129); // MainHand: take the sword off
        Assert.Null(fighter.Equipment.MainHand);
        Assert.Contains(sword, Game.Inventory.Items);
        // Unequipping puts the sword into the shared inventory and takes its attack bonus off the
        // fighter.
        Assert.Equal(attack - sword.State.Attack, fighter.Stats.Attack);

        EquippableItem longSword = ItemGenerator.Instantiate<EquippableItem>((Item)Resources.Load("Items/Weapons/Long Sword"));
        Game.Inventory.Add(longSword);
        Click(200, 84);  // the long sword (2nd line): select
        Click(200, 84);  // and wear it
        Assert.Same(longSword, fighter.Equipment.MainHand);
        Click(200, 60);  // the short sword: select
        // Wearing an item sends the one it replaces back into the inventory.
        Click(200, 60);  // and wear it: the long sword goes back
        Assert.Same(sword, fighter.Equipment.MainHand);
        Assert.Contains(longSword, Game.Inventory.Items);
        Assert.DoesNotContain(sword, Game.Inventory.Items);
        Assert.Equal(attack, fighter.Stats.Attack);

        Click(258, 18);  // Ok
        Assert.Null(GameObject.Find("PartyInventoryUI(Clone)"));
        Assert.True(UI.enabled);
    }

    [Fact]
    public void TrialIsNotEnteredWithoutItsCost()
    {
        Construct(2, 0);
        ClickLot(2);
        Click(22, 62);   // Trial tab
        // Gold is lowered after the tab opens, so the trial click finds too little and neither the
        // mode nor the gold changes.
        Game.World.Resources.Gold = 150;
        Click(70, 40);
        Assert.Equal(GameMode.Town, Game.CurrentMode);
        Assert.Equal(150, Gold);
    }

    [Fact]
    public void DestroyedBuildingRefundsHalfOfWhatWasPaid()
    {
        Construct(2, 2); // Farm: 200
        Home.UpgradeBuilding(Home.Buildings[2]); // 300
        Building lot = Home.DestroyBuilding(Home.Buildings[2]);
        Assert.IsType<BuildingEmpty>(lot);
        Assert.Same(lot, Home.Buildings[2]);
        // Half of the 200 build plus the 300 upgrade comes back: 500 + 250 = 750. The Farm type's
        // cost stays 200.
        Assert.Equal(500 + (200 + 300) / 2, Gold);
        Assert.Equal(200, BuildingType.FindType("Farm").Costs[0].Gold);
    }

    [Fact]
    public void TownWithANullLotTakesItsTurnAndOffersConstruction()
    {
        // A null lot must not break the turn (1000 + 100 = 1100) or hide Farm from construction,
        // while Mage Guild stays unavailable.
        Home.Buildings[3] = null;
        Game.World.NextTurn();
        Assert.Equal(1100, Gold);
        Assert.True(Home.IsAvailable(BuildingType.FindType("Farm")));
        Assert.False(Home.IsAvailable(BuildingType.FindType("Mage Guild")));
    }
}
