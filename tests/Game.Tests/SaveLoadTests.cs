/*
 * Drives saving and loading the way a player does, then compares the world before and after. Menu,
 * SaveFromMenu and StartWithLoad wrap the click and start sequences. Saved strips what changes
 * between two writes of the same state, so two saves can be compared as strings. Saves live in
 * PlayerPrefs under "game_" + slot + ".game". Tests also edit those strings to check how a load
 * treats names that no longer match a definition, empty slots and failed starts.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Saving and loading as the start runs them: the game menu behind the world screen's menu button, and `load SLOT`.
public class SaveLoadTests : NewGameTest
{
    // The menu button (world screen, or the party panel in a dungeon), then a button of the game menu:
    // slot rows at y 60, 100, 140; save x 78, load x 118.
    static void Menu(float x, float y)
    {
        // In Adventure mode the menu button sits on the party panel, so the first click depends on
        // the mode.
        if (Game.CurrentMode == GameMode.Adventure)
            Click(218, 138);
        else
            Click(290, 130);
        // The second click only means anything if the game menu really opened.
        Assert.IsType<GameMenuUI>(UIManager.CurrentDialog);
        Click(x, y);
    }

    static void SaveFromMenu(int slot)
    {
        // Slot 1 maps to y 60, slot 2 to 100 and slot 3 to 140 (20 + slot * 40).
        Menu(78, 20 + slot * 40);
        Click(78, 180);
        Assert.Null(UIManager.CurrentDialog);
    }

    static void EndTurn()
    {
        Click(290, 210);
        // Runs 30 frames so the turn has finished before the test reads the world.
        Engine.Run(30);
    }

    // A save without its date line and the play time, which grows with every frame.
    static string Saved(int slot)
    {
        string save = PlayerPrefs.GetString("game_" + slot + ".game");
        // Substring from the first newline drops the date line. The regex drops TimePlayed, which
        // differs even between saves of one world.
        return Regex.Replace(save.Substring(save.IndexOf('\n')), "<TimePlayed>.*</TimePlayed>", "");
    }

    // Quit to the main menu (a new process starts there too), then what the start does for `load SLOT`.
    static void StartWithLoad(int slot)
    {
        // The FlowController flags are set before StartGame, as the start sets them for `load
        // SLOT`.
        Game.SetMode(GameMode.MainMenu);
        Engine.Reset();
        SceneBuilder.Build();
        FlowController.Instance.LoadGame = true;
        FlowController.Instance.SaveSlot = slot;
        FlowController.Instance.StartGame();
        Engine.Run(2);
    }

    [Fact]
    public void SaveQuitAndStartWithLoadBringsTheWorldBack()
    {
        Click(22, 22);   // the town
        Engine.Run(2);
        Click(24, 216);  // the party's inventory: Disband
        Click(218, 18);
        Click(24, 68);   // the first hero forms a party; the others stay in town
        Click(298, 86);
        Click(298, 46);  // World
        Engine.Run(2);
        // A turn passes, so the saved Turn is not the starting value.
        EndTurn();
        Character hero = (Character)Game.World.Parties[0].Party.ActiveMembers.First();
        // Cleared skills, 3 damage and 50 fame are values a new game lacks, so the checks can tell
        // a loaded world from a fresh one.
        hero.Skills.Clear();
        hero.Damage(3, DamageTypes.Neutral);
        Game.AddFame(50);
        World before = Game.World;
        SaveFromMenu(1);
        // A filled slot reports its save time as year-month-day hour:minute:second.
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", SaveLoadXml.GetSaveGameInfo(1));

        StartWithLoad(1);

        World world = Game.World;
        // A load builds a new World object.
        Assert.NotSame(before, world);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
        Assert.Equal(before.Turn, world.Turn);
        // Types are compared in order rather than identity, because the loaded world holds new
        // instances.
        Assert.Equal(before.Objects.Select(o => o.GetType()), world.Objects.Select(o => o.GetType()));
        Assert.Equal(before.Towns.SelectMany(t => t.Buildings).Select(b => b.GetType()), world.Towns.SelectMany(t => t.Buildings).Select(b => b.GetType()));
        Assert.Equal(before.Events.Select(e => e.GetType()), world.Events.Select(e => e.GetType()));
        Assert.IsType<MultiStageQuest>(QuestManager.Instance.Quests.Single());
        Assert.Equal(50, Game.Fame);
        Character loaded = (Character)world.Parties[0].Party.ActiveMembers.First();
        Assert.Equal(hero.Name, loaded.Name);
        Assert.Empty(loaded.Skills);
        Assert.Equal(hero.Stats.HP, loaded.Stats.HP);
        Assert.NotNull(loaded.Effects);
        // Encodes the party members (null as "-"), the town's heroes and the town hall's recruits
        // as one string, so one assert covers where every hero ended up.
        Func<World, string> heroes = w => string.Join(";", w.Parties.Select(wp => string.Join(",", wp.Party.Members.Select(c => c == null ? "-" : c.Name))))
            + "|" + string.Join(",", w.Towns.First().Heroes.Select(c => c == null ? "-" : c.Name))
            + "|" + string.Join(",", ((BuildingTownHall)w.Towns.First().Buildings[0]).Recruits.Select(c => c.Name));
        Assert.Equal(heroes(before), heroes(world));
        // One party with one hero and five empty slots, an empty town slot followed by three
        // heroes, then two recruits.
        Assert.Matches(@"^\w+,-,-,-,-,-\|-,\w+,\w+,\w+\|\w+,\w+$", heroes(world));

        SaveFromMenu(2);
        // Saving again right after the load must give the same text apart from the date and play
        // time.
        Assert.Equal(Saved(1), Saved(2));
    }

    [Fact]
    public void SaveInsideADungeonAndLoadItResumesTheAdventure()
    {
        Point cave = PlaceNextToHome("Cave").Position;
        // Slot 3 gets a world-screen save before the dungeon is entered; the test later loads it
        // from inside the dungeon.
        SaveFromMenu(3);
        RouteTo(cave);
        ClickTile(cave, 0);
        Engine.Frame();
        Click(278, 208);
        Engine.Run(8);
        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Click(218, 178);
        Engine.Run(20);
        GridTransform at = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
        Point position = at.Position;
        GridDirection facing = at.Direction;
        SaveFromMenu(1);

        StartWithLoad(1);

        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Assert.Equal(cave, Dungeon.Instance.WorldPosition);
        Transform player = Dungeon.Instance.GetActivePlayer();
        Assert.Equal(position, player.GetComponent<GridTransform>().Position);
        Assert.Equal(facing, player.GetComponent<GridTransform>().Direction);
        // The dungeon player holds the world's first Party object itself.
        Assert.Same(Game.World.Parties[0].Party, player.GetComponent<PlayerHud>().Party);
        Assert.Equal(TurnManager.TurnModes.Adventure, GameObject.Find("AdventureManager").GetComponent<TurnManager>().Mode);
        SaveFromMenu(2);
        Assert.Equal(Saved(1), Saved(2));

        // Back to the world save from inside the dungeon: the dungeon goes.
        Menu(118, 140);
        // One frame lets the load from slot 3 run; it returns to the world screen and empties the
        // dungeon.
        Engine.Frame();
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
        Assert.Equal(0, Dungeon.Instance.transform.childCount);
    }

    [Fact]
    public void LoadFromTheGameMenuDuringAGame()
    {
        SaveFromMenu(1);
        int gold = Game.World.Resources.Gold;
        EndTurn();
        Assert.Equal(1, Game.World.Turn);

        Menu(118, 60);
        Engine.Frame();

        Assert.Null(UIManager.CurrentDialog);
        // The load closes the menu and restores turn 0 and the gold read at save time. A later
        // EndTurn shows the loaded world still plays.
        Assert.Equal(0, Game.World.Turn);
        Assert.Equal(gold, Game.World.Resources.Gold);
        EndTurn();
        Assert.Equal(1, Game.World.Turn);
    }

    [Fact]
    public void StatsAreKeptForThisGameInItsSaveAndForAllGamesInTheirKeys()
    {
        // 2 * 86400 + 3725 = 176525, set well above anything a fresh test run reaches.
        double before = 2 * 86400 + 3725;
        Game.UniverseStats.TimePlayed = before;
        Game.HeroRecruited();
        int recruited = Game.UniverseStats.HerosRecruited;
        EndTurn();

        GameStats all = new GameStats();
        // A fresh GameStats reads the totals kept for all games. TimePlayed may have grown since,
        // hence InRange.
        all.Read();
        Assert.InRange(all.TimePlayed, before, Game.UniverseStats.TimePlayed);
        Assert.Equal(recruited, all.HerosRecruited);

        SaveFromMenu(1);
        double played = Game.Stats.TimePlayed;
        StartWithLoad(1);
        // Game.Stats comes from this game's save, so it counts the one hero recruited here.
        Assert.Equal(1, Game.Stats.HerosRecruited);
        Assert.InRange(Game.Stats.TimePlayed, played, played + 1);
    }

    // A save naming a skill that is no longer defined loads without it, and saves again.
    [Fact]
    public void ASkillNoLongerDefinedIsLeftOutOnLoad()
    {
        SaveFromMenu(1);
        string save = PlayerPrefs.GetString("game_1.game");
        // Power Strike must be in the save, or the rename below would change nothing.
        Assert.Contains("<string>Power Strike</string>", save);
        PlayerPrefs.SetString("game_1.game", save.Replace("<string>Power Strike</string>", "<string>Lost Strike</string>"));

        StartWithLoad(1);

        Character fighter = (Character)Game.World.Parties[0].Party.ActiveMembers.First(c => c.ClassName == "Fighter");
        // The undefined skill is dropped rather than kept as a null entry.
        Assert.DoesNotContain(null, fighter.Skills);
        SaveFromMenu(2);
        Assert.DoesNotContain("Lost Strike", Saved(2));
    }

    [Fact]
    public void AnEmptySlotShowsNothingAndCannotBeLoaded()
    {
        PlayerPrefs.DeleteKey("game_3.game");
        World world = Game.World;

        Menu(118, 140);

        // An empty slot gives an empty info string; its load button leaves the menu open and the
        // world untouched.
        Assert.Equal("", SaveLoadXml.GetSaveGameInfo(3));
        Assert.IsType<GameMenuUI>(UIManager.CurrentDialog);
        Assert.Same(world, Game.World);
    }

    [Fact]
    public void ASaveWhoseBuildingTypeIsNoLongerDefinedIsNotLoaded()
    {
        SaveFromMenu(1);
        // Renaming EmptyLot to an undefined type makes the whole load fail, not just that
        // building.
        PlayerPrefs.SetString("game_1.game", PlayerPrefs.GetString("game_1.game").Replace("<string>EmptyLot</string>", "<string>Old Lot</string>"));
        World world = Game.World;

        Menu(118, 60);
        Engine.Frame();

        Assert.Same(world, Game.World);
        EndTurn();
        Assert.Equal(1, Game.World.Turn);
    }

    [Fact]
    public void AFailedLoadAtTheStartLeavesNoGameAndDoesNotThrow()
    {
        PlayerPrefs.DeleteKey("game_3.game");
        Game.World = null;

        StartWithLoad(3);

        // A failed start load leaves Game.World null.
        Assert.Null(Game.World);
    }
}
