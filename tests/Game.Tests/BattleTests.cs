using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DungeonGenerator;
using UnityEngine;
using Xunit;

// The battle jobs as the start runs them: a new game, a cave next to the home town entered, a monster group met
// (spawned by the dungeon's own code beside the party, facing it; a Wait turn starts the fight), then the battle
// buttons (Attack 84, Skill 122, Item 160, Pass 198 at y 202), the menus' rows and the party panel's profiles.
public class BattleTests : IDisposable
{
    public BattleTests()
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

    static Party Heroes { get { return Game.World.Parties[0].Party; } }
    static Character Hero(string cls) { return (Character)Heroes.ActiveMembers.First(c => c.ClassName == cls); }
    static Dungeon Dungeon { get { return Dungeon.Instance; } }
    static GridTransform At { get { return Dungeon.GetActivePlayer().GetComponent<GridTransform>(); } }
    static TurnManager Turns { get { return GameObject.Find("AdventureManager").GetComponent<TurnManager>(); } }
    static BattleManager Battle { get { return GameObject.Find("AdventureManager").GetComponent<BattleManager>(); } }
    static Character Active { get { return (Character)Heroes.ActiveMembers.FirstOrDefault(c => c.Active); } }
    static int Count(string item) { return Game.Inventory.Where(i => i.Name == item).Sum(i => i.StackCount + 1); }

    static void ClickTile(Point p, int button)
    {
        HexTileRenderer r = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
        Vector2 at = new Vector2(160f, 120f) + r.Magnification * (r.TileCenterToWorld(p) - r.View);
        Engine.Click(at.x, at.y, button);
        Engine.Frame();
    }

    // A cave next to the home town, the party routed onto it with right clicks, Enter in its dialog.
    static void EnterCave()
    {
        World w = Game.World;
        Point home = w.Towns.First().Position;
        Point p = w.Terrain.Neighbours(home).SelectMany(n => w.Terrain.Neighbours(n))
            .First(n => n != home && w.FindObject(n) == null && w.Terrain[n] != (byte)TerrainType.Water && !w.Terrain.Neighbours(home).Contains(n));
        w.AddObject(WorldObject.CreateObject(WorldObjectType.FindType("Cave"), p));
        ClickTile(p, 1);
        ClickTile(p, 1);
        Engine.Run(20);
        ClickTile(p, 0);
        Engine.Frame();
        Engine.Click(278, 208);
        Engine.Run(8);
        foreach (MonsterWander m in UnityEngine.Object.FindSceneObjectsOfType(typeof(MonsterWander)))
            m.MoveRate = 1000;
    }

    static bool Open(int dir)
    {
        Point local = Dungeon.WorldToFloor(At.Position);
        Direction[] toMap = { Direction.North, Direction.West, Direction.South, Direction.East };
        return !Dungeon.GetFloor(At.Position)[new Point(local.X, Dungeon.Height - 1 - local.Y)].HasWall(toMap[dir % 4]);
    }

    // The party turns (LeftTurn button) until its side `side` (0 ahead, 1 left, 2 behind, 3 right) is open (and
    // `facing` holds); the dungeon spawns the monsters there facing the party; a Wait turn.
    static void Face(int side, Func<GridDirection, bool> facing)
    {
        for (int i = 0; i < 8 && !(Open((int)At.Direction + side) && facing(At.Direction)); ++i)
        {
            Engine.Click(218, 178);
            Engine.Run(20);
        }
    }

    static Transform Meet(int side, Func<GridDirection, bool> facing, string[] monsters, int level = 1)
    {
        Face(side, facing);
        Point cell = At.Position + GridTransform.DirectionToPoint((GridDirection)(((int)At.Direction + side) % 4));
        Transform group = Dungeon.GetMonsters(0).Cast<Transform>().Last();
        typeof(Dungeon).GetMethod("SpawnMonsterGroup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Dungeon, new object[] {
            Dungeon.MonsterParty, Dungeon.GetMonsters(0), new Vector3(cell.X, 0, cell.Y), Quaternion.identity,
            monsters.Select(m => level).ToList(), monsters.Select(m => (MonsterClass)Resources.Load("Monsters/" + m, typeof(MonsterClass))).ToList() });
        group = Dungeon.GetMonsters(0).Cast<Transform>().Last();
        group.GetComponent<MonsterWander>().MoveRate = 1000;
        group.GetComponent<BlockMoveController>().ForceDirectionImmediate((GridDirection)(((int)At.Direction + side + 2) % 4));
        Engine.Click(258, 138);
        for (int i = 0; i < 20 && Turns.BattleManager == null; ++i)
            Engine.Frame();
        return group;
    }

    static Transform Meet(params string[] monsters)
    {
        return Meet(0, d => true, monsters);
    }

    static List<Creature> Monsters(Transform group) { return group.GetComponent<PartyComponent>().Party.ActiveMembers.ToList(); }

    static string Log(Action a)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    // Frames until a hero is to choose (its profile lights up) or the battle is over.
    static Character NextTurn()
    {
        for (int i = 0; i < 2000 && Turns.BattleManager != null && Active == null; ++i)
            Engine.Frame();
        return Turns.BattleManager != null ? Active : null;
    }

    static void Click(float x, float y)
    {
        Engine.Click(x, y);
        Engine.Run(3);
    }

    // The Skill or Item menu, then two clicks on the row (select, use).
    static void Pick(float button, int row)
    {
        Click(button, 220);
        Click(100, 80 + 12 * row);
        Click(100, 80 + 12 * row);
    }

    static void UseSkill(Character c, string skill)
    {
        Pick(140, c.Skills.Where(s => (s.Type & SkillType.Combat) != 0 && !(s is PassiveSkill)).ToList().FindIndex(s => s.Name == skill));
    }

    static void UseItem(string item)
    {
        Pick(178, Game.Inventory.Where(i => i is UsableItem && (((UsableItem)i).Skill.Type & SkillType.Combat) != 0).ToList().FindIndex(i => i.Name == item));
    }

    // A profile on the party panel (Target mode).
    static void Target(Creature c)
    {
        Click(24 + 44 * Heroes.Members.IndexOf(c), 216);
    }

    [Fact]
    public void ABattleBeginsWithTheFlankDelayAndOneCommandPerLivingMember()
    {
        EnterCave();
        Hero("Rogue").Stats.HP = 0;
        // the group comes from the west at a party facing north, or from the south at one facing east
        bool west = Open(1);
        Func<GridDirection, bool> facing = d => d == (west ? GridDirection.North : GridDirection.East);
        Face(west ? 1 : 3, facing);
        Assert.True(facing(At.Direction));
        string log = Log(() => Meet(west ? 1 : 3, facing, new[] { "Goblin", "Goblin" }));
        Assert.Equal(TurnManager.TurnModes.Battle, Turns.Mode);
        Assert.Contains("[Message] Flanked!", log);

        string queue = Log(Battle.ShowCommandQueue);
        var commands = Regex.Matches(queue, @"\t(\d+): \[BattleEventCommand\]: \[Creature: Name=(.*)\]").Cast<Match>()
            .Select(m => new { Time = int.Parse(m.Groups[1].Value), Name = m.Groups[2].Value }).ToList();
        string[] living = Heroes.LivingMembers.Select(c => c.Name).ToArray();
        Assert.Equal(living.Concat(new[] { "Goblin", "Goblin" }).OrderBy(n => n), commands.Select(c => c.Name).OrderBy(n => n));
        Assert.True(commands.Where(c => living.Contains(c.Name)).Min(c => c.Time) > commands.Where(c => c.Name == "Goblin").Max(c => c.Time) + 10);

        // the phases run: the goblins act first, then a hero is asked
        Character hero = NextTurn();
        Assert.NotNull(hero);
        Assert.True(living.Contains(hero.Name));
        Assert.True(Heroes.LivingMembers.Sum(c => c.Stats.MaxHP - c.Stats.HP) > 0 || MessageLog.Messages.Any(m => m.Text.StartsWith("Goblin misses")));
    }

    [Fact]
    public void TheHeroesAttackUseSkillsAndItemsOrPass()
    {
        EnterCave();
        Character priest = Hero("Priest");
        priest.Stats.HP = 5;
        Meet(0, d => true, new[] { "Goblin", "Goblin" }, 2);
        bool item = false, skill = false, pass = false, attack = false;
        for (Character c = NextTurn(); c != null && !(item && skill && pass && attack); c = NextTurn())
        {
            if (!item)
            {
                int vials = Count("Healing Vial");
                UseItem("Healing Vial");
                Assert.Equal(PlayerHudMode.Target, Dungeon.GetActivePlayer().GetComponent<PlayerHud>().Mode);
                Click(298, 22);
                Assert.Same(c, Active);
                Assert.Equal(vials, Count("Healing Vial"));
                UseItem("Healing Vial");
                Target(priest);
                Assert.Equal(vials - 1, Count("Healing Vial"));
                Engine.Run(10);
                Assert.True(priest.Stats.HP > 5);
                item = true;
            }
            else if (!skill)
            {
                Skill s = c.Skills.First(k => (k.Type & SkillType.Combat) != 0);
                int mp = c.Stats.MP;
                UseSkill(c, s.Name);
                if (s.Targeting == SkillTargetingMode.Friend)
                    Target(priest);
                Engine.Run(5);
                Assert.Equal(mp - s.MpCost, c.Stats.MP);
                skill = s.MpCost > 0;
            }
            else if (!pass)
            {
                MessageLog.ClearMessages();
                Click(216, 220);
                Assert.Null(Active);
                Engine.Run(30);
                Assert.DoesNotContain(MessageLog.Messages, m => m.Text.StartsWith(c.Name));
                pass = true;
            }
            else
            {
                MessageLog.ClearMessages();
                Click(102, 220);
                Engine.Run(30);
                Assert.Contains(MessageLog.Messages, m => m.Text.StartsWith(c.Name + " does ") || m.Text.StartsWith(c.Name + " misses "));
                attack = true;
            }
        }
        Assert.True(item && skill && pass && attack);
    }
}
