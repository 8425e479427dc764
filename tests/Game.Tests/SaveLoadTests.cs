using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Saving and loading as the start runs them: the game menu behind the world screen's menu button, and `load SLOT`.
public class SaveLoadTests : IDisposable
{
    public SaveLoadTests()
    {
        Engine.Reset();
        SceneBuilder.Build();
        FlowController.Instance.WorldSettings.Id = 7;
        FlowController.Instance.NewGame();
        Engine.Run(2);
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    static void Click(float x, float y)
    {
        Engine.Click(x, y);
        Engine.Frame();
    }

    // The world screen's menu button, then a button of the game menu: slot rows at y 60, 100, 140; save x 200, load x 240.
    static void Menu(float x, float y)
    {
        Click(290, 130);
        Assert.IsType<GameMenuUI>(UIManager.CurrentDialog);
        Click(x, y);
    }

    static void SaveFromMenu(int slot)
    {
        Menu(200, 20 + slot * 40);
        Click(240, 180);
        Assert.Null(UIManager.CurrentDialog);
    }

    static void EndTurn()
    {
        Click(290, 210);
        Engine.Run(30);
    }

    // A save without its date line and the play time, which grows with every frame.
    static string Saved(int slot)
    {
        string save = PlayerPrefs.GetString("game_" + slot + ".game");
        return Regex.Replace(save.Substring(save.IndexOf('\n')), "<TimePlayed>.*</TimePlayed>", "");
    }

    // Quit to the main menu (a new process starts there too), then what the start does for `load SLOT`.
    static void StartWithLoad(int slot)
    {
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
        EndTurn();
        Character hero = (Character)Game.World.Parties[0].Party.ActiveMembers.First();
        hero.Skills.Clear();
        hero.Damage(3, DamageTypes.Neutral);
        Game.AddFame(50);
        World before = Game.World;
        SaveFromMenu(1);
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", SaveLoadXml.GetSaveGameInfo(1));

        StartWithLoad(1);

        World world = Game.World;
        Assert.NotSame(before, world);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
        Assert.Equal(before.Turn, world.Turn);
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

        SaveFromMenu(2);
        Assert.Equal(Saved(1), Saved(2));
    }

    [Fact]
    public void LoadFromTheGameMenuDuringAGame()
    {
        SaveFromMenu(1);
        int gold = Game.World.Resources.Gold;
        EndTurn();
        Assert.Equal(1, Game.World.Turn);

        Menu(240, 60);
        Engine.Frame();

        Assert.Null(UIManager.CurrentDialog);
        Assert.Equal(0, Game.World.Turn);
        Assert.Equal(gold, Game.World.Resources.Gold);
        EndTurn();
        Assert.Equal(1, Game.World.Turn);
    }

    [Fact]
    public void AnEmptySlotShowsNothingAndCannotBeLoaded()
    {
        PlayerPrefs.DeleteKey("game_3.game");
        World world = Game.World;

        Menu(240, 140);

        Assert.Equal("", SaveLoadXml.GetSaveGameInfo(3));
        Assert.IsType<GameMenuUI>(UIManager.CurrentDialog);
        Assert.Same(world, Game.World);
    }

    [Fact]
    public void AFailedLoadAtTheStartLeavesNoGameAndDoesNotThrow()
    {
        PlayerPrefs.DeleteKey("game_3.game");
        Game.World = null;

        StartWithLoad(3);

        Assert.Null(Game.World);
    }
}
