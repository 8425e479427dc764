/*
 * Drives the running world the way a player would, sending frames, mouse clicks and key presses
 * through Engine. It then checks the world model, the UI components found by name in the scene,
 * and the renderer's view. The static properties look up Game.World and the scene objects again on
 * each access, so they follow whatever game is current. Some tests set state directly, such as
 * positions, HP or owned flags, call World.NextTurn or read a private field by reflection, so they
 * can pin down turn-end rules without going through the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The world jobs as the start runs them: the scene from SceneBuilder, a new game, then frames, clicks and keys.
public class WorldTests : NewGameTest
{
    static World World { get { return Game.World; } }
    /// <summary>
    /// The tests take the first entry of Parties as the player's party and the first town as home.
    /// </summary>
    static WorldParty Party { get { return Game.World.Parties[0]; } }
    static Point Home { get { return Game.World.Towns.First().Position; } }
    /// <summary>
    /// GameObject.Find returns null when no object has that name, so the GetComponent call would
    /// then throw a NullReferenceException.
    /// </summary>
    static WorldUI UI { get { return GameObject.Find("WorldUI").GetComponent<WorldUI>(); } }
    static HexTileRenderer Renderer { get { return GameObject.Find("World Renderer").GetComponent<HexTileRenderer>(); } }

    [Fact]
    public void NewGameGeneratesTheWorldAndShowsIt()
    {
        Town home = World.Towns.First();
        Assert.True(home.Owned);
        Assert.Equal(6, home.Proxies.Count);
        // Past the first building, exactly six must be empty lots, matching the six proxies.
        Assert.Equal(6, home.Buildings.Skip(1).Count(b => b is BuildingEmpty));
        Assert.True(World.Towns.Count(t => t is CapturableTown) >= 2);
        Assert.Equal(4, World.Objects.Count(o => o.Type.name.StartsWith("Pillar")));
        Assert.True(World.Objects.Count(o => o is CrystalTowerWorldObject) >= 4);
        Assert.Single(World.Objects, o => o.Name == "The Forge");
        Assert.IsType<MultiStageQuest>(QuestManager.Instance.Quests.Single());
        Assert.Equal(4, Party.Party.ActiveMembers.Count());
        // Each item counts as StackCount + 1, so an item with StackCount 2 counts as 3; the
        // inventory must hold nine in all.
        Assert.Equal(9, Game.Inventory.Items.Sum(i => i.StackCount + 1));

        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.True(UI.enabled);
        Assert.False(GameObject.Find("TownUI").GetComponent<TownUI>().enabled);
        Assert.False(GameObject.Find("AdventureManager").GetComponent<TurnManager>().enabled);
        // The view starts centred on home: the renderer's View equals the world position of the
        // home tile.
        Assert.Equal(Renderer.TileToWorld(Home), Renderer.View);
        Assert.Same(Party, UI.SelectedParty);
        Assert.True(World.IsTileVisible(Home));
    }

    [Fact]
    public void WorldRandomizerGeneratesAndPaintsTheMinimap()
    {
        var go = new GameObject("Randomizer");
        var randomizer = go.AddComponent<WorldRandomizer>();
        randomizer.WorldSettings = new GameWorldSettings { Id = 3, WorldSize = GameWorldSize.Tiny };
        randomizer.WorldTextures = FlowController.Instance.WorldTextures;
        go.SendMessage("Generate");

        Assert.Equal(20, World.Width);
        Assert.Equal(4, World.Objects.Count(o => o.Type.name.StartsWith("Pillar")));
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.Equal(World.Width * 2, randomizer.WorldMap.width);
        Assert.Equal(World.Height, randomizer.WorldMap.height);
    }

    [Fact]
    public void RightClicksRouteAndMoveTheParty()
    {
        // Picks a land tile two steps from home: a neighbour of home's first neighbour that is
        // neither home nor next to home.
        Point target = World.Terrain.Neighbours(World.Terrain.Neighbours(Home)[0])
            .First(p => p != Home && !World.Terrain.Neighbours(Home).Contains(p) && World.Terrain[p] != (byte)TerrainType.Water);
        // The first right click (button 1) only plans a route ending at the target; the party
        // stays home until the same tile is clicked again.
        ClickTile(target, 1);
        Assert.Equal(target, Party.Path.Path.Last());
        Assert.Equal(Home, Party.Position);

        ClickTile(target, 1);
        Engine.Run(20);
        Assert.Equal(target, Party.Position);
        Assert.Null(Party.Path);
        // Walking two tiles spends movement points, so fewer than 6 remain, and the planned path
        // is cleared on arrival.
        Assert.True(Party.MovementPoints < 6);
        // Arriving reveals every tile around the target.
        Assert.True(World.Terrain.Neighbours(target).All(World.IsTileVisible));
    }

    [Fact]
    public void EndTurnMovesPartiesAndStartsTheNextTurn()
    {
        Point target = World.Terrain.Neighbours(Home).First(p => World.Terrain[p] != (byte)TerrainType.Water);
        ClickTile(target, 1);
        Creature leader = Party.Party.Leader;
        // HP set to 1, gold saved and the kill count set to 42 give each turn-end effect a
        // baseline to compare against.
        leader.Stats.HP = 1;
        int gold = World.Resources.Gold;
        Game.UniverseStats.MonstersKilled = 42;
        // Clicking (298, 218) and running ten frames must bring the world to turn 1, with the
        // planned move carried out and movement points refilled.
        Engine.Click(298, 218);
        Engine.Run(10);

        Assert.Equal(1, World.Turn);
        Assert.Equal(target, Party.Position);
        Assert.Equal(Party.MaxMovementPoints, Party.MovementPoints);
        Assert.True(leader.Stats.HP > 1);
        Assert.True(World.Resources.Gold > gold);
        Assert.Equal(42, PlayerPrefs.GetInt("NumMonstersKilled"));

        // the view visits the new quest goals, then the party is still the one selected
        Engine.Run(1000);
        // A thousand frames give the view time to visit each goal and return to the party's tile.
        Assert.Equal(Renderer.TileToWorld(target), Renderer.View);
        Assert.Same(Party, UI.SelectedParty);
    }

    [Fact]
    public void ReachedTreasureIsTakenFromItsDialog()
    {
        WorldObject treasure = PlaceNextToHome("Treasure");
        int gold = World.Resources.Gold;
        RouteTo(treasure.Position);
        // Reaching the treasure makes its dialog UIManager.CurrentDialog and disables the world UI
        // while the dialog is open.
        Assert.Same(treasure, ((WorldObjectUI)UIManager.CurrentDialog).WorldObject);
        Assert.False(UI.enabled);

        // Clicking (278, 208) in the dialog takes the treasure: gold rises, the object leaves
        // World.Objects and the world UI comes back.
        Engine.Click(278, 208);
        Engine.Run(2);
        Assert.True(World.Resources.Gold > gold);
        Assert.DoesNotContain(treasure, World.Objects);
        Assert.True(UI.enabled);
    }

    [Fact]
    public void TrainerTeachesTheHeroPickedOnThePartyPanel()
    {
        WorldObject trainer = PlaceNextToHome("Warrior Trainer");
        // The trainer type's first skill is the lesson expected, and its Cost is checked against
        // the gold spent.
        TrainerSkill lesson = ((WorldTrainerType)trainer.Type).Skills[0];
        RouteTo(trainer.Position);
        int gold = World.Resources.Gold;
        // Button 0 here, unlike button 1 for routing, opens the party panel in Disable mode.
        ClickTile(trainer.Position, 0);
        Engine.Frame();
        PlayerHud hud = Find<PlayerHud>().Single();
        Assert.Equal(PlayerHudMode.Disable, hud.Mode);

        // Two clicks at the same point switch the panel to Target mode, and the next click at (24,
        // 216) teaches the leader, charges the cost and returns the panel to Disable.
        Click(100, 90);
        Click(100, 90);
        Assert.Equal(PlayerHudMode.Target, hud.Mode);
        Click(24, 216);
        Assert.Contains(lesson.Skill, Party.Party.Leader.Skills);
        Assert.Equal(gold - lesson.Cost, World.Resources.Gold);
        Assert.Equal(PlayerHudMode.Disable, hud.Mode);

        // Closing the panel destroys the PlayerHud and enables the world UI again.
        Engine.Click(298, 218);
        Engine.Run(2);
        Assert.Empty(Find<PlayerHud>());
        Assert.True(UI.enabled);
    }

    [Fact]
    public void PartyPanelUsesAnItemOnTheHeroPicked()
    {
        Creature leader = Party.Party.Leader;
        leader.Stats.HP = 1;
        // The same point (24, 216) opens the panel when none is open and, as the lesson test
        // shows, picks the hero once the panel is in Target mode.
        Click(24, 216);
        PlayerHud hud = Find<PlayerHud>().Single();
        Assert.Same(Party.Party, hud.Party);
        Assert.False(UI.enabled);

        Click(298, 62);
        Click(100, 24);
        Click(100, 24);
        Assert.Equal(PlayerHudMode.Target, hud.Mode);
        Click(24, 216);
        Assert.True(leader.Stats.HP > 1);
        // Using one item takes the inventory count from nine to eight and returns the panel to
        // Item mode.
        Assert.Equal(8, Game.Inventory.Items.Sum(i => i.StackCount + 1));
        Assert.Equal(PlayerHudMode.Item, hud.Mode);

        Engine.Click(298, 218);
        Engine.Run(2);
        Assert.Empty(Find<PlayerHud>());
        Assert.True(UI.enabled);
    }

    [Fact]
    public void PartyPanelEquipsAnItemFromTheInventory()
    {
        Creature leader = Party.Party.Leader;
        Item old = ItemGenerator.Instantiate<Item>((Item)Resources.Load("Items/Weapons/Short Sword", typeof(Item)));
        Item sword = ItemGenerator.Instantiate<Item>((Item)Resources.Load("Items/Weapons/Long Sword", typeof(Item)));
        // With a short sword already in the main hand, equipping the long sword must swap the old
        // one back into the inventory.
        leader.Equipment.SetItem(EquipmentSlots.MainHand, (EquippableItem)old);
        Game.Inventory.Add(sword);
        Click(24, 216);
        Click(298, 22);
        Click(62, 22);
        Click(100, 140);
        Click(100, 140);
        Assert.Same(sword, leader.Equipment.GetItem(EquipmentSlots.MainHand));
        Assert.DoesNotContain(sword, Game.Inventory.Items);
        Assert.Contains(old, Game.Inventory.Items);
    }

    // Slips S3, S4, S6, S7, S8 of notes/world.md (S5 in the end turn test).
    [Fact]
    public void NewGameStartsWithoutFame()
    {
        // Fame added before NewGame shows that both Fame and FameLv reset.
        Game.AddFame(5000);
        FlowController.Instance.NewGame();
        Assert.Equal(0, Game.Fame);
        Assert.Equal(0, Game.FameLv);
    }

    [Fact]
    public void SpawnedMonsterKnowsItsDungeon()
    {
        // Runs turns until some monster exists, stopping at turn 40 so a world without spawns
        // cannot loop forever; First then throws if none appeared.
        while (!World.Objects.OfType<MonsterWorldObject>().Any() && World.Turn < 40)
            World.NextTurn();
        MonsterWorldObject monster = World.Objects.OfType<MonsterWorldObject>().First();
        // The monster's Creator resolves through FindObject to the dungeon that spawned it, and
        // that dungeon must count exactly one spawn.
        DungeonWorldObject dungeon = (DungeonWorldObject)World.FindObject(monster.Creator);
        Assert.Equal(1, dungeon.SpawnCount);
    }

    [Fact]
    public void FindEmptyTileAtTheMapCornerStaysOnTheMap()
    {
        // The lookup runs 20 times, so a result off the map on any call fails the test.
        for (int i = 0; i < 20; ++i)
            Assert.True(World.Tiles.IsPointValid(World.FindEmptyTile(new Point(0, 0), 6)));
    }

    [Fact]
    public void ATownWonWhileAPartySeesItsTilesOwnsThemAfterTheTurn()
    {
        CapturableTown outpost = World.Towns.OfType<CapturableTown>().First();
        // The party stands on a free tile next to the outpost, so the outpost's tiles are in its
        // sight when the turn ends.
        Party.Position = World.Terrain.Neighbours(outpost.Position).First(n => World.FindObject(n) == null);
        outpost.Owned = true;
        World.NextTurn();
        // Overlay is a private field read by name, so renaming it breaks this test.
        TileMap overlay = (TileMap)typeof(World).GetField("Overlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(World);
        Assert.All(World.Terrain.Neighbours(outpost.Position), p => Assert.Equal(3, overlay[p])); // OverlayTiles.Owned
    }

    [Fact]
    public void TemplesOfEachOwnedTownCountOnceForRegeneration()
    {
        foreach (Town town in World.Towns.Take(2))
        {
            town.Owned = true;
            // Builds a temple on lot 1 of each of the first two towns after marking them owned.
            town.ConstructBuilding(BuildingType.FindType("Temple"), 1);
        }
        Creature leader = Party.Party.Leader;
        leader.Stats.HP = 1;
        // The factors multiply to a divisor of 2.25 (8 × 0.75 = 6, × 0.5 = 3, × 0.75 = 2.25); with
        // MaxHP 45 the leader goes from 1 to 1 + 20 = 21.
        World.NextTurn();
        // 8 * 0.75 (home's temple) * 0.5 (the party is home) * 0.75 (the outpost's temple)
        Assert.Equal(1 + (int)(leader.Stats.MaxHP / 2.25f), leader.Stats.HP);
    }

    [Fact]
    public void DefeatDialogLeavesTheMapAlone()
    {
        // A treasure at (0, 0) gives the map an object that confirming the defeat dialog must
        // leave in place.
        WorldObject corner = World.AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Treasure"), new Point(0, 0)));
        UI.ShowDialog("Defeat!", "Your party has been defeated.");
        Engine.Frame();
        // This is the same point that takes a treasure in its own dialog; here it must only close
        // the dialog and enable the world UI again.
        Engine.Click(278, 208);
        Engine.Run(2);
        Assert.Same(corner, World.FindObject(new Point(0, 0)));
        Assert.True(UI.enabled);
    }

    [Fact]
    public void KeysScrollAndZoomTheMap()
    {
        Vector2 view = UI.View;
        // A frame after each key press lets the UI read the key before the next one is pressed.
        Engine.PressKey(KeyCode.RightArrow);
        Engine.Frame();
        Engine.PressKey(KeyCode.DownArrow);
        Engine.Frame();
        Assert.True(UI.View.x > view.x && UI.View.y > view.y);

        // Z zooms in to magnification 2 over 12 frames, and X zooms back out to 1.
        Engine.PressKey(KeyCode.Z);
        Engine.Run(12);
        Assert.Equal(2f, Renderer.Magnification);
        Engine.PressKey(KeyCode.X);
        Engine.Run(12);
        Assert.Equal(1f, Renderer.Magnification);
    }
}
