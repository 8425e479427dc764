/*
 * Drives quests through the game's own moves, clicks and turns on the new game set up by
 * NewGameTest. Reach gives the party a one-step path and calls World.MoveParty; ClickParty centres
 * the view and clicks the party's tile to open the object's dialog; fixed screen points pick
 * dialog options. The tests cover the main quest's stages, a giver's dungeon, reward and cooldown,
 * a guild's treasure hunt, timed failures and the quest log. The assertions read the shared state
 * in QuestManager.Instance.Quests, MessageLog and the world's objects and resources.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The quest jobs as the start runs them: the scene from SceneBuilder, a new game, then the world's own moves, clicks and turns.
public class QuestTests : NewGameTest
{
    /// <summary>
    /// These properties read Game.World and find WorldUI again on each access, so they follow the
    /// world of the running test.
    /// </summary>
    static World World { get { return Game.World; } }
    static WorldParty Party { get { return Game.World.Parties[0]; } }
    static WorldUI UI { get { return GameObject.Find("WorldUI").GetComponent<WorldUI>(); } }

    // The party steps onto p through the world's own move (World.MoveParty -> MoveTo -> QuestManager.PartyMoved).
    static void Reach(Point p)
    {
        // The path holds the current position and then p, and 99 movement points keep points from
        // limiting the step.
        Party.Path = new WorldPath();
        Party.Path.Path.Add(Party.Position);
        Party.Path.Path.Add(p);
        Party.MovementPoints = 99;
        World.MoveParty(Party);
    }

    /// <summary>
    /// Hides the base Click: two frames instead of one, so the dialog the click opens or closes has
    /// settled before the next assertion.
    /// </summary>
    new static void Click(float x, float y)
    {
        Engine.Click(x, y);
        Engine.Run(2);
    }

    // A left click on the selected party's own tile interacts with the object there (the view is centred on the party first).
    static void ClickParty()
    {
        var renderer = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
        // Centring first keeps the tile on screen; the click point is then (160,120) plus
        // magnification times the tile centre's offset from the view.
        UI.View = renderer.TileToWorld(Party.Position);
        Engine.Frame();
        Vector2 at = new Vector2(160f, 120f) + renderer.Magnification * (renderer.TileCenterToWorld(Party.Position) - renderer.View);
        Click(at.x, at.y);
    }

    // The party on the giver's tile interacts with it, then picks the dialog's right-hand option (Accept).
    static void TalkAndAccept(QuestWorldObject giver)
    {
        Reach(giver.Position);
        ClickParty();
        // The dialog offers Refuse then Accept; (278,208) is the right-hand option, and the dialog
        // must be closed afterwards.
        Assert.Equal(new[] { "Refuse", "Accept" }, ((WorldObjectUI)UIManager.CurrentDialog).Options);
        Click(278, 208);
        Assert.Null(UIManager.CurrentDialog);
    }

    static QuestWorldObject Giver(string type)
    {
        // The first quest object whose type is named so; First throws if there is none.
        return World.Objects.OfType<QuestWorldObject>().First(o => o.Type.name == type);
    }

    [Fact]
    public void MainQuestAdvancesStageByStageToTheEnd()
    {
        // A new game holds exactly one quest, a multi-stage one whose first stage has four phases.
        var quest = (MultiStageQuest)QuestManager.Instance.Quests.Single();
        var pillars = (MultiPhaseQuest)quest.Stages[0];
        string[] elements = { "Air", "Earth", "Fire", "Water" };
        // Phases run Air, Earth, Fire, Water; reaching each End completes it, and the stage stays
        // 0 until all four are done.
        for (int i = 0; i < 4; i++)
        {
            Assert.Equal(0, quest.CurrentStage);
            Assert.Contains(elements[i], World.FindObject(pillars.Phases[i].End).Name);
            Reach(pillars.Phases[i].End);
            Assert.True(pillars.Phases[i].Completed);
        }

        Assert.Equal(1, quest.CurrentStage);
        var forge = (ForgeWorldObject)World.Objects.Single(o => o.Name == "The Forge");
        // The forge starts cleared; reaching it in stage 1 reopens it and moves the quest to stage
        // 2.
        Assert.True(forge.Cleared);
        Reach(forge.Position);
        Assert.Equal(2, quest.CurrentStage);
        Assert.False(forge.Cleared); // its dungeon opens

        var towers = (MultiPhaseQuest)quest.Stages[2];
        var first = World.Objects.OfType<CrystalTowerWorldObject>().First();
        foreach (Quest phase in towers.Phases)
        {
            var tower = (CrystalTowerWorldObject)World.FindObject(phase.End);
            Assert.False(tower.Cleared);
            Assert.Equal("Climb " + tower.Name, phase.Description);
            Reach(phase.End);
        }
        // Visiting every tower leaves the quest active; it completes only through MissionComplete.
        Assert.Same(quest, QuestManager.Instance.Quests.Single());

        // The four towers are one dungeon, reported at the first tower (the dungeon issue drives MissionManager there).
        QuestManager.MissionComplete(first.Position);
        Assert.True(quest.Completed);
        Assert.Empty(QuestManager.Instance.Quests);
    }

    [Fact]
    public void QuestGiverCreatesTheDungeonPaysItsRewardAndOffersANewMissionLater()
    {
        var giver = Giver("Cottage");
        var type = (WorldQuestType)giver.Type;
        TalkAndAccept(giver);

        var quest = (WorldQuest)QuestManager.Instance.Quests.Last();
        var dungeon = (DungeonWorldObject)World.FindObject(quest.End);
        Assert.Equal(giver.Position, quest.Start);
        Assert.Equal("Cave", dungeon.Type.name);
        // DestroyOnExit is why the cave is gone from World.Objects after ExitDungeon below.
        Assert.True(dungeon.DestroyOnExit);
        Assert.Equal("Clear " + dungeon.Name, quest.Description);
        Assert.Equal(type.TextHasQuest, giver.Description);

        // The cave's mission: the party enters, the monsters fall, a turn passes (MissionManager reports the cave's position).
        Reach(dungeon.Position);
        // Enters the cave through its dialog's right-hand option, switching the game to Adventure
        // mode.
        ClickParty();
        Click(278, 208);
        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        foreach (MonsterWander group in UnityEngine.Object.FindSceneObjectsOfType(typeof(MonsterWander)))
        {
            foreach (Creature c in group.GetComponent<PartyComponent>().Party.Members)
            {
                // Every wandering group's members are set to 0 HP so the fight is already won.
                c.Stats.HP = 0;
            }
        }
        // The clicks at (258,138) and (158,188), each followed by 20 frames, are where the quest
        // is dropped and the giver's text turns to the reward info.
        Engine.Click(258, 138);
        Engine.Run(20);
        Assert.DoesNotContain(quest, QuestManager.Instance.Quests);
        Assert.Equal(type.TextRewardInfo, giver.Description);
        Engine.Click(158, 188);
        Engine.Run(20);
        GameObject.Find("AdventureManager").GetComponent<MissionManager>().ExitDungeon(null);
        Engine.Run(5);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.DoesNotContain(dungeon, World.Objects);

        int gold = World.Resources.Gold;
        // Items are counted as StackCount + 1 per entry, so the +1 check below holds whether or
        // not the reward stacks.
        int items = Game.Inventory.Items.Sum(i => i.StackCount + 1);
        // Talking again pays the first content's gold and one item, and turns the giver idle with
        // icon 1.
        TalkAndAccept(giver);
        Assert.Equal(gold + type.Contents[0].Gold, World.Resources.Gold);
        Assert.Equal(items + 1, Game.Inventory.Items.Sum(i => i.StackCount + 1));
        Assert.Equal(type.TextIdle, giver.Description);
        Assert.Equal(1, giver.Icon);

        World.NextTurn();
        Assert.Equal(type.TextIdle, giver.Description);
        // After 26 turns in all the giver offers a mission again, with icon 0; after one turn it
        // is still idle.
        for (int i = 0; i < 25; i++)
        {
            World.NextTurn();
        }
        Assert.Equal(type.TextHasMissionInfo, giver.Description);
        Assert.Equal(0, giver.Icon);
    }

    [Fact]
    public void TreasureHuntFromTheThievesGuildEndsWithTheTreasureOnTheMap()
    {
        // A guild two tiles from home (not every world places one).
        Point home = World.Towns.First().Position;
        // The first land tile with no object among the neighbours of home's neighbours; unlike
        // PlaceNextToHome, tiles next to home are not excluded.
        Point free = World.Terrain.Neighbours(home).SelectMany(n => World.Terrain.Neighbours(n))
            .First(p => p != home && World.FindObject(p) == null && World.Terrain[p] != (byte)TerrainType.Water);
        var guild = World.AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Thieves Guild"), free));
        Reach(guild.Position);
        ClickParty();
        // Two clicks in the guild's screen; afterwards gold is 900, the tabbed screen is gone and
        // the world UI is enabled again.
        Click(22, 62);
        Click(118, 218);
        Assert.Equal(900, World.Resources.Gold);
        Assert.Empty(UnityEngine.Object.FindSceneObjectsOfType(typeof(TabbedWorldUI)));
        Assert.True(UI.enabled);

        var hunt = (MultiStageQuest)QuestManager.Instance.Quests.Last();
        Assert.Equal("Treasure Hunt", hunt.Type.name);
        Assert.Equal(3, hunt.Stages.Count);
        // All three stages are GoTo goals, reached in order while CurrentStage follows each.
        Assert.All(hunt.Stages, s => Assert.Equal(QuestGoal.GoTo, s.Type.Goal));
        foreach (Quest stage in hunt.Stages)
        {
            Assert.Same(stage, hunt.Stages[hunt.CurrentStage]);
            Reach(stage.End);
        }

        Assert.DoesNotContain(hunt, QuestManager.Instance.Quests);
        // The last stage's end holds a treasure, and the find message is logged exactly once.
        Assert.IsType<TreasureWorldObject>(World.FindObject(hunt.Stages.Last().End));
        Assert.Single(MessageLog.Messages, m => m.Text == "You found the treasure!");
    }

    [Fact]
    public void TimedQuestFailsWhenItsTurnsRunOutAndTheGiverIsFreeAgain()
    {
        var giver = Giver("Crystal Camp");
        TalkAndAccept(giver);
        var quest = (TimedWorldQuest)QuestManager.Instance.Quests.Last();
        Assert.Equal("Clear " + World.FindObject(quest.End).Name + " in 10 turns", quest.Description);

        // After 9 turns the quest is still active; the 10th turn fails it and logs "Failed Quest:"
        // with its description.
        for (int i = 0; i < 9; i++)
        {
            World.NextTurn();
        }
        Assert.Contains(quest, QuestManager.Instance.Quests);
        World.NextTurn();
        Assert.DoesNotContain(quest, QuestManager.Instance.Quests);
        Assert.Contains(MessageLog.Messages, m => m.Text == "Failed Quest: " + quest.Description);

        Assert.Equal(((WorldQuestType)giver.Type).TextHasMissionInfo, giver.Description);
        // After 1000 frames, when no party is selected, (24,216) is clicked before talking to the
        // giver again.
        Engine.Run(1000);
        if (UI.SelectedParty == null)
        {
            Click(24, 216);
        }
        TalkAndAccept(giver);
        Assert.IsType<TimedWorldQuest>(QuestManager.Instance.Quests.Last());
    }

    [Fact]
    public void AStageWhoseTurnsRunOutFailsItsQuest()
    {
        Point home = World.Towns.First().Position;
        // A hand-built hunt whose first stage is "Clear in Time"; ten turns fail that stage, and
        // its failure removes the whole hunt.
        var hunt = (MultiStageQuest)QuestType.CreateQuest(QuestType.FindType("Treasure Hunt"), home, home);
        hunt.Stages.Add(QuestType.CreateQuest(QuestType.FindType("Clear in Time"), home, home));
        hunt.Stages.Add(QuestType.CreateQuest(QuestType.FindType("Follow the Map"), home, Party.Position));
        QuestManager.CreateQuest(hunt);
        for (int i = 0; i < 10; i++)
        {
            World.NextTurn();
        }
        Assert.Contains(MessageLog.Messages, m => m.Text == "Failed Quest: " + hunt.Stages[0].Description);
        Assert.DoesNotContain(hunt, QuestManager.Instance.Quests);
    }

    [Fact]
    public void QuestLogListsTheQuestsExpandsOneAndCloses()
    {
        // (298,98) opens the quest log and disables the world UI; the private list of shown rows
        // and the selected index are read by reflection.
        Click(298, 98);
        var log = (QuestManagerUI)UIManager.CurrentDialog;
        Assert.False(UI.enabled);
        FieldInfo shown = typeof(QuestManagerUI).GetField("Quests", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo selected = typeof(QuestManagerUI).GetField("m_selectedQuest", BindingFlags.NonPublic | BindingFlags.Instance);
        // At first the log shows one row, the main quest.
        Assert.Single((IList)shown.GetValue(log));

        // The first click on a row selects it, a second expands it to 2 rows; two clicks at
        // (60,35) bring the list to 6.
        Click(60, 25);
        Assert.Equal(0, selected.GetValue(log));
        Click(60, 25);
        Assert.Equal(2, ((IList)shown.GetValue(log)).Count);
        Click(60, 35);
        Click(60, 35);
        Assert.Equal(6, ((IList)shown.GetValue(log)).Count);

        // (290,214) closes the log and enables the world UI again.
        Click(290, 214);
        Assert.Null(UIManager.CurrentDialog);
        Assert.True(UI.enabled);
    }
}
