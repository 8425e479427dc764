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
public class BattleTests : NewGameTest
{
    /// <summary>
    /// The first world party; the tests take it to be the one that enters the cave.
    /// </summary>
    static Party Heroes { get { return Game.World.Parties[0].Party; } }
    /// <summary>
    /// First throws when no active member has that class, so each test assumes one hero per class.
    /// </summary>
    static Character Hero(string cls) { return (Character)Heroes.ActiveMembers.First(c => c.ClassName == cls); }
    static Dungeon Dungeon { get { return Dungeon.Instance; } }
    static GridTransform At { get { return Dungeon.GetActivePlayer().GetComponent<GridTransform>(); } }
    static TurnManager Turns { get { return GameObject.Find("AdventureManager").GetComponent<TurnManager>(); } }
    static BattleManager Battle { get { return GameObject.Find("AdventureManager").GetComponent<BattleManager>(); } }
    /// <summary>
    /// Null while no hero is waiting for a command, which NextTurn relies on.
    /// </summary>
    static Character Active { get { return (Character)Heroes.ActiveMembers.FirstOrDefault(c => c.Active); } }
    /// <summary>
    /// Each entry counts StackCount + 1, so StackCount is the number of extra items: an entry with
    /// StackCount 2 counts 3.
    /// </summary>
    static int Count(string item) { return Game.Inventory.Where(i => i.Name == item).Sum(i => i.StackCount + 1); }

    // A cave next to the home town, the party routed onto it with right clicks, Enter in its dialog.
    static void EnterCave()
    {
        Point p = PlaceNextToHome("Cave").Position;
        RouteTo(p);
        ClickTile(p, 0);
        Engine.Frame();
        Engine.Click(278, 208);
        Engine.Run(8);
        // Done after the run, so it also reaches the groups the floor spawned on entry.
        foreach (MonsterWander m in UnityEngine.Object.FindSceneObjectsOfType(typeof(MonsterWander)))
            m.MoveRate = 1000;
    }

    static bool Open(int dir)
    {
        // dir is a GridDirection index taken mod 4, so Direction + side may exceed 3: facing 3
        // with side 2 gives 5, index 1, West.
        Point local = Dungeon.WorldToFloor(At.Position);
        Direction[] toMap = { Direction.North, Direction.West, Direction.South, Direction.East };
        // The floor's rows run opposite to grid Y, hence Height - 1 - Y.
        return !Dungeon.GetFloor(At.Position)[new Point(local.X, Dungeon.Height - 1 - local.Y)].HasWall(toMap[dir % 4]);
    }

    // The party turns (LeftTurn button) until its side `side` (0 ahead, 1 left, 2 behind, 3 right) is open and
    // `facing` holds.
    static void Face(int side, Func<GridDirection, bool> facing)
    {
        // At most 8 turns, two full circles. If no facing fits, it stops without failing, so
        // callers that depend on the facing must assert it.
        for (int i = 0; i < 8 && !(Open((int)At.Direction + side) && facing(At.Direction)); ++i)
        {
            Engine.Click(218, 178);
            Engine.Run(20);
        }
    }

    // Then the dungeon spawns the monsters on that side, facing the party, and a Wait turn starts the battle.
    static Transform Meet(int side, Func<GridDirection, bool> facing, string[] monsters, int level = 1)
    {
        Face(side, facing);
        // The neighbouring cell on that side, e.g. facing 3 with side 1 gives (3 + 1) % 4 = 0.
        Point cell = At.Position + GridTransform.DirectionToPoint((GridDirection)(((int)At.Direction + side) % 4));
        // The method is non-public, so the arguments must keep its order. Every monster gets the
        // same level.
        typeof(Dungeon).GetMethod("SpawnMonsterGroup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Dungeon, new object[] {
            Dungeon.MonsterParty, Dungeon.GetMonsters(0), new Vector3(cell.X, 0, cell.Y), Quaternion.identity,
            monsters.Select(m => level).ToList(), monsters.Select(m => (MonsterClass)Resources.Load("Monsters/" + m, typeof(MonsterClass))).ToList() });
        // Assumes the spawn appends its group as the last child.
        Transform group = Dungeon.GetMonsters(0).Cast<Transform>().Last();
        // The same rate EnterCave gives every wandering group on the floor.
        group.GetComponent<MonsterWander>().MoveRate = 1000;
        // Side + 2 is the opposite direction, so the group faces the party.
        group.GetComponent<BlockMoveController>().ForceDirectionImmediate((GridDirection)(((int)At.Direction + side + 2) % 4));
        Engine.Click(258, 138);
        // If no battle starts within 20 frames, the group is returned anyway and the caller's
        // asserts catch it.
        for (int i = 0; i < 20 && Turns.BattleManager == null; ++i)
            Engine.Frame();
        return group;
    }

    static Transform Meet(params string[] monsters)
    {
        // The side ahead, any facing, level 1.
        return Meet(0, d => true, monsters);
    }

    static List<Creature> Monsters(Transform group) { return group.GetComponent<PartyComponent>().Party.ActiveMembers.ToList(); }

    static string Log(Action a)
    {
        // Console.Out is restored even when the action throws, so later output is not lost.
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    // Frames until a hero is to choose (its profile lights up) or the battle is over.
    static Character NextTurn()
    {
        // Gives up after 2000 frames. That also returns null, as at the end of a battle, so the
        // callers' loops end.
        for (int i = 0; i < 2000 && Turns.BattleManager != null && Active == null; ++i)
            Engine.Frame();
        return Turns.BattleManager != null ? Active : null;
    }

    /// <summary>
    /// Hides the inherited Click. The three frames after each click let the UI react before the
    /// next click.
    /// </summary>
    new static void Click(float x, float y)
    {
        Engine.Click(x, y);
        Engine.Run(3);
    }

    // The Skill or Item menu, then two clicks on the row (select, use).
    static void Pick(float button, int row)
    {
        Click(button, 220);
        // Rows are 12 pixels apart from y 80; the second click on the same row uses it.
        Click(100, 80 + 12 * row);
        Click(100, 80 + 12 * row);
    }

    static void UseSkill(Character c, string skill)
    {
        // The index must follow the menu's own list: combat skills that are not passive, in the
        // character's order.
        Pick(140, c.Skills.Where(s => (s.Type & SkillType.Combat) != 0 && !(s is PassiveSkill)).ToList().FindIndex(s => s.Name == skill));
    }

    static void UseItem(string item)
    {
        // Same rule for items: usable items whose skill is a combat skill, in inventory order.
        Pick(178, Game.Inventory.Where(i => i is UsableItem && (((UsableItem)i).Skill.Type & SkillType.Combat) != 0).ToList().FindIndex(i => i.Name == item));
    }

    // A profile on the party panel (Target mode): two columns at the screen's sides, rows from the top.
    static void Target(Creature c)
    {
        // Members, not living members, so a dead hero keeps its slot. Index 3 gives x 300, y 90.
        int i = Heroes.Members.IndexOf(c);
        Click(20 + i % 2 * 280, 30 + i / 2 * 60);
    }

    [Fact]
    public void ABattleBeginsWithTheFlankDelayAndOneCommandPerLivingMember()
    {
        EnterCave();
        // The rogue is dead, so it must get no command in the queue.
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
        // The flank delay: every hero's first command comes more than 10 time units after the last
        // goblin's.
        Assert.True(commands.Where(c => living.Contains(c.Name)).Min(c => c.Time) > commands.Where(c => c.Name == "Goblin").Max(c => c.Time) + 10);

        // the phases run: the goblins act first, then a hero is asked
        Character hero = NextTurn();
        Assert.NotNull(hero);
        Assert.True(living.Contains(hero.Name));
        // Either some hero has lost HP or a goblin missed, proving the goblins acted.
        Assert.True(Heroes.LivingMembers.Sum(c => c.Stats.MaxHP - c.Stats.HP) > 0 || MessageLog.Messages.Any(m => m.Text.StartsWith("Goblin misses")));
    }

    [Fact]
    public void TheHeroesAttackUseSkillsAndItemsOrPass()
    {
        EnterCave();
        Character priest = Hero("Priest");
        // Low HP, so the vial's healing shows even if it is small.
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
                // Leaving Target mode must neither end the turn nor spend the vial.
                Click(298, 218);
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
                // A skill that costs no MP does not count, so the check waits for one that costs
                // MP.
                skill = s.MpCost > 0;
            }
            else if (!pass)
            {
                MessageLog.ClearMessages();
                Click(216, 220);
                // Pass ends the turn at once, and the hero then does nothing in the log.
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

    static void Toughen(int levels)
    {
        foreach (Character h in Heroes.ActiveMembers)
        {
            // LevelUp(null) adds the class's bonus without attribute points.
            for (int i = 0; i < levels; ++i)
                h.LevelUp(null);
            h.BaseStats.MaxHP += 300;
            h.BaseStats.MaxMP += 50;
            // UpdateStats before Heal, so the heal fills up to the raised maximum.
            h.UpdateStats();
            h.Heal();
        }
    }

    [Fact]
    public void MonstersChooseByTheirBehaviours()
    {
        EnterCave();
        Toughen(0);
        List<Creature> m = Monsters(Meet("Rat King", "Lich"));
        // Half of MaxHP is the lich's enrage condition.
        m[1].Stats.HP = m[1].Stats.MaxHP / 2;
        string log = Log(() =>
        {
            for (int i = 0; i < 20 && NextTurn() != null; ++i)
                Click(216, 220);
        });
        // the rat king calls rats (weight 2) while its MP lasts (4 each), then falls back to its base attack
        Assert.Equal(2, Regex.Matches(log, @"\[Message\] Rat King summons  Rat").Count);
        Assert.True(m[0].Stats.MP < 4);
        Assert.Matches(@"(Rat King summons  Rat[\s\S]*){2}\[Message\] Rat King (does \d+ damage to|misses)", log);
        // the lich, at half health in stage 0, enrages once (stage 1), then only rampages: two bites in one action
        Assert.Single(Regex.Matches(log, "Lich flies into a rage!"));
        Assert.Equal(1, Battle.Stage);
        Assert.Matches(@"Lich flies into a rage![\s\S]*Rampage \(MonsterBehaviour\)\s+(\[Log\].*\n)*\[Message\] Lich (does|misses) .*\n(\[Log\].*\n)*\[Message\] Lich (does|misses) ", log);
    }

    [Fact]
    public void SkillsResolve()
    {
        EnterCave();
        Toughen(4);
        Character fighter = Hero("Fighter"), rogue = Hero("Rogue"), priest = Hero("Priest"), mage = Hero("Mage");
        // The dead mage makes the priest cast Raise Dead first.
        mage.Stats.HP = 0;
        List<Creature> m = Monsters(Meet(0, d => true, new[] { "Slime", "Vampire Bat" }, 3));
        foreach (Creature x in m)
        {
            // Triple HP keeps the monsters alive long enough for every skill to be seen, within
            // the cap of 40 turns.
            x.BaseStats.MaxHP *= 3;
            x.UpdateStats();
            x.Heal();
        }
        int turn = 0;
        string log = Log(() =>
        {
            for (Character c = NextTurn(); c != null && turn < 40; c = NextTurn(), ++turn)
            {
                if (c == fighter)
                    UseSkill(c, turn % 2 == 0 ? "Shield Bash" : "Double Strike");
                else if (c == rogue)
                {
                    UseSkill(c, "Poison Blade");
                    Engine.Run(20);
                    Assert.Contains(m, x => x.HasBuff((Skill)Resources.Load("Skills/Poison Blade", typeof(Skill))));
                }
                else if (c == mage)
                    UseSkill(c, new[] { "Ice Storm", "Weaken", "Mana Drain" }[turn % 3]);
                else
                {
                    string skill = mage.Status != CreatureStatus.Alive ? "Raise Dead" : Heroes.LivingMembers.Any(h => h.Stats.HP < h.Stats.MaxHP / 2) ? "Heal" : "Bless";
                    UseSkill(c, skill);
                    // Heal goes to the hero missing the most HP, since HP - MaxHP is most negative
                    // there; Bless goes to the fighter, and Raise Dead to the mage.
                    Target(skill == "Heal" ? Heroes.LivingMembers.OrderBy(h => h.Stats.HP - h.Stats.MaxHP).First() : skill == "Bless" ? fighter : mage);
                }
            }
        });
        Assert.Contains("[Message] " + mage.Name + " returns from the dead", log);
        Assert.Contains("[Message] " + fighter.Name + " is strengthened", log);
        Assert.Contains("[Message] Bless has expired on " + fighter.Name, log);
        Assert.Matches(@"\[Message\] \w+ is weakened", log);
        Assert.Matches(@"\[Message\] (" + priest.Name + @" heals \w+|\w+ healed) for \d+ HP", log);
        Assert.Matches(@"\[Message\] " + fighter.Name + @" stuns (Slime|Vampire Bat)", log);
        Assert.Matches(@"\[Message\] " + mage.Name + @" absorbs \d+ MP from", log);
        // Ice Storm hits both monsters in one cast.
        Assert.Matches(@"\[Message\] " + mage.Name + @" does \d+ damage to Slime\n[\s\S]*?\[Message\] " + mage.Name + @" does \d+ damage to Vampire Bat", log);
        Assert.Matches(@"\[Message\] Vampire Bat drains \d+ HP from", log);
        Assert.Contains("[Message] Slime replicates!", log);
        Assert.Matches(@"\[Message\] " + rogue.Name + @" does \d+ damage to", log);
        Assert.Null(Turns.BattleManager);
        // Bless has run out by the end of the battle.
        Assert.Empty(fighter.Buffs);
    }

    // A random-target skill hits a living creature, a hero's pick or a monster's; a monster with no MP weighs its
    // magic conditions (the cultist's Mana Leech at a quarter of its MP) as at none.
    [Fact]
    public void RandomTargetsAreLivingAndAMonsterWithoutMpStillChooses()
    {
        EnterCave();
        Toughen(0);
        foreach (Character h in Heroes.ActiveMembers)
            h.TeachSkill((Skill)Resources.Load("Skills/Monster/Mana Leech", typeof(Skill)), false);
        List<Creature> m = Monsters(Meet("Goblin", "Cultist"));
        // With the goblin dead, every random target must be the cultist.
        m[0].Stats.HP = 0;
        Hero("Mage").Stats.HP = 0;
        Hero("Priest").Stats.HP = 0;
        // Both zeroed, so the Mana Leech condition sees a monster with no MP.
        m[1].Stats.MaxMP = 0;
        m[1].Stats.MP = 0;
        string log = Log(() =>
        {
            for (int i = 0; i < 12 && NextTurn() != null; ++i)
                UseSkill(Active, "Mana Leech");
            Engine.Run(20);
        });
        Assert.DoesNotContain("[Exception]", log);
        // One absorption from the cultist for each of the 12 hero turns.
        Assert.Equal(12, Regex.Matches(log, @"\[Message\] \w+ absorbs \d+ MP from Cultist").Count);
        Assert.DoesNotContain("MP from Goblin", log);
        int leeches = Regex.Matches(log, @"Mana Leech \(MonsterBehaviour\)").Count;
        Assert.True(leeches > 0);
        Assert.Equal(leeches, Regex.Matches(log, @"\[Message\] Cultist absorbs").Count);
    }

    [Fact]
    public void VictoryGivesXpGoldAndFameThenTheLevelUpDialog()
    {
        EnterCave();
        Character fighter = Hero("Fighter"), rogue = Hero("Rogue"), mage = Hero("Mage");
        mage.Stats.HP = 0;
        // Enough that the reward brings the fighter more than one level, as the asserts below
        // show.
        fighter.XP = 490;
        int gold = Game.World.Resources.Gold, fame = Game.Fame;
        List<Creature> m = Monsters(Meet("Goblin", "Goblin"));
        foreach (Creature x in m)
            x.Stats.HP = 1;
        for (Character c = NextTurn(); c != null; c = NextTurn())
            Click(102, 220);

        AdventureDialogUI reward = (AdventureDialogUI)UIManager.CurrentDialog;
        Assert.Equal("Victory!", reward.Title);
        int xp = m.Sum(x => ((Monster)x).MonsterClass.GetXpValue(x.Level));
        Assert.StartsWith(xp + " XP\n", reward.Text);
        int found = int.Parse(Regex.Match(reward.Text, @"(\d+) Gold").Groups[1].Value);
        Click(158, 188);
        Assert.Equal(gold + found, Game.World.Resources.Gold);
        // Fame is a quarter of the XP, rounded down.
        Assert.Equal(fame + xp / 4, Game.Fame);
        // A dead hero gets no share.
        Assert.Equal(0, mage.XP);
        // The XP is split among the three living heroes, rounded up: 10 XP gives each 4.
        Assert.Equal((xp + 2) / 3, rogue.XP);

        // the fighter's level-up: the class's 5 points on the "+" column, then OK; the next level is offered at once
        LevelUpDialogUI dialog = (LevelUpDialogUI)UIManager.CurrentDialog;
        Assert.Same(fighter, dialog.Character);
        int strength = fighter.BaseAttributes.Strength, endurance = fighter.BaseAttributes.Endurance, speed = fighter.BaseAttributes.Speed;
        Click(238, 188);
        Assert.Equal(1, fighter.Level);
        for (int i = 0; i < 6; ++i)
            Click(232, 100);
        Click(238, 188);
        Assert.Equal(2, fighter.Level);
        Assert.Equal(strength + 5, fighter.BaseAttributes.Strength);
        Assert.Same(dialog, UIManager.CurrentDialog);
        for (int i = 0; i < 5; ++i)
            Click(232, 112);
        // One point is taken back, so the next OK must not level up.
        Click(208, 112);
        Click(238, 188);
        // OK is refused while a point is unspent.
        Assert.Equal(2, fighter.Level);
        Click(232, 136);
        Click(238, 188);
        Assert.Equal(3, fighter.Level);
        Assert.Equal(endurance + 4, fighter.BaseAttributes.Endurance);
        Assert.Equal(speed + 1, fighter.BaseAttributes.Speed);
        Assert.Null(UIManager.CurrentDialog);
        Assert.Equal(TurnManager.TurnModes.Adventure, Turns.Mode);
    }

    [Fact]
    public void DefeatEndsTheAdventure()
    {
        EnterCave();
        Party party = Heroes;
        // At 1 HP each, the ogre king's hits end the party while it only passes.
        foreach (Creature h in party.ActiveMembers)
            h.Stats.HP = 1;
        Meet("Ogre King");
        for (Character c = NextTurn(); c != null; c = NextTurn())
            Click(216, 220);
        Engine.Run(5);
        Assert.DoesNotContain(party.ActiveMembers, h => h.Status == CreatureStatus.Alive);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        // The defeated party is removed from the world.
        Assert.DoesNotContain(Game.World.Parties, p => p.Party == party);
    }

    // A click on a lot of the town where the town camera sees it.
    static void ClickLot(int lot)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(GameObject.Find("TownUI").GetComponent<TownUI>().LotLocation[lot]);
        // WorldToScreenPoint counts y from the bottom, but clicks count it from the top.
        Click(p.x, Screen.height - p.y);
    }

    // The town button, the Arena built on lot 2, its dialog (the Trial tab), the first hero; the fight is won, the
    // trial dungeon cleared and left through its entrance: back in the town with the arena's or the trial's skill.
    [Theory]
    [InlineData(false, "Arena Novice")]
    [InlineData(true, "Toughness")]
    public void AnArenaOrTrialFightFromTheTownIsWonAndRewarded(bool trial, string reward)
    {
        Click(22, 22);
        ClickLot(2);
        Click(160, 182);
        ClickLot(2);
        if (trial)
            Click(22, 62);
        Character hero = (Character)Heroes.Leader;
        Click(70, 40);
        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Assert.Equal(new Creature[] { hero }, Dungeon.GetActivePlayer().GetComponent<PartyComponent>().Party.ActiveMembers);
        foreach (MonsterWander g in UnityEngine.Object.FindSceneObjectsOfType(typeof(MonsterWander)))
            UnityEngine.Object.DestroyImmediate(g.gameObject);

        Meet("Rat");
        for (Character c = NextTurn(); c != null; c = NextTurn())
            Click(102, 220);
        Assert.Equal("Victory!", ((AdventureDialogUI)UIManager.CurrentDialog).Title);
        Click(158, 188);
        Assert.True(hero.XP > 0);
        Engine.Run(5);
        Assert.Equal("Mission Complete!", ((AdventureDialogUI)UIManager.CurrentDialog).Title);
        Click(158, 188);

        Face(0, d => true);
        Engine.Click(258, 178);
        Engine.Run(20);
        Engine.Click(258, 218);
        Engine.Run(20);
        Click(178, 188);
        Assert.Equal(GameMode.Town, Game.CurrentMode);
        Assert.Contains(hero.Skills, s => s.Name == reward);
    }

    // Rules on the battle's paths: resistance scales damage, healing stops at MaxHP; an item's skill speaks for its
    // user; a sprite asked for an animation its atlas lacks keeps the one it plays, and one that lacks it from the
    // side and rear plays the front's there; Detect Monsters lasts Duration + DurationPerLevel * level.
    [Fact]
    public void ResistanceItemMessagesMissingAnimationsAndDetectMonsters()
    {
        EnterCave();
        Character hero = Hero("Fighter");
        hero.BaseResistances.SetResistance(DamageTypes.Fire, 50);
        hero.UpdateStats();
        int hp = hero.Stats.HP;
        // 50 fire resistance halves the damage: 10 becomes 5.
        Assert.Equal(5, hero.Damage(10, DamageTypes.Fire));
        Assert.Equal(10, hero.Damage(10, DamageTypes.Neutral));
        // Negative damage heals, but only up to MaxHP: after 5 + 10 damage it heals 15, not 100.
        Assert.Equal(-15, hero.Damage(-100, DamageTypes.Neutral));
        Assert.Equal(hp, hero.Stats.HP);

        DirectDamageSkill drink = ScriptableObject.CreateInstance<DirectDamageSkill>();
        drink.Message = "{Character} drinks";
        UsableItem potion = ScriptableObject.CreateInstance<UsableItem>();
        potion.Skill = drink;
        UseItemSkill use = ScriptableObject.CreateInstance<UseItemSkill>();
        use.Item = potion;
        use.Execute(null, 1, hero, new List<Creature> { hero });
        Assert.Equal(hero.Name + " drinks", MessageLog.Messages.Last().Text);

        SpriteAnimator sprite = UnityEngine.Object.FindSceneObjectsOfType(typeof(SpriteAnimator)).Cast<SpriteAnimator>().First();
        sprite.PlayAnimation("cast");
        Assert.DoesNotContain("[Exception]", Log(() => Engine.Run(5)));
        sprite.PrefixSide = "side ";
        sprite.PrefixRear = "rear ";
        sprite.PlayAnimation("attack", true);
        sprite.transform.parent.GetComponent<BlockMoveController>().ForceDirectionImmediate(At.Direction);
        Assert.DoesNotContain("[Exception]", Log(() => Engine.Run(5)));

        ((Skill)Resources.Load("Skills/Detect Monsters", typeof(Skill))).Execute(null, 2, hero, new List<Creature> { hero });
        Assert.Equal(150, hero.Buffs.Single().Duration);
        Assert.True(Dungeon.GetActivePlayer().GetComponent<MapUI>().ShowMonsters);
    }

    static int CommandTime(string name)
    {
        return Regex.Matches(Log(Battle.ShowCommandQueue), @"\t(\d+): \[BattleEventCommand\]: \[Creature: Name=" + name + @"\]").Cast<Match>().Min(m => int.Parse(m.Groups[1].Value));
    }

    // Shield Bash delays the goblin's command by its StunTime (60, +5 a level); a goblin of a level whose drop rate
    // reaches 1 leaves a random item in the victory's reward.
    [Fact]
    public void StunDelaysByItsStunTimeAndTheRandomDropIsInTheReward()
    {
        EnterCave();
        foreach (Character h in Heroes.ActiveMembers)
        {
            // The extra HP lets the heroes survive a level-7000 goblin.
            h.BaseStats.MaxHP += 1000000;
            h.UpdateStats();
            h.Heal();
            h.TeachSkill((Skill)Resources.Load("Skills/Shield Bash", typeof(Skill)), false);
        }
        // Level 7000 pushes the drop rate up to 1; HP 1 lets the first attack end the fight.
        Monsters(Meet(0, d => true, new[] { "Goblin" }, 7000))[0].Stats.HP = 1;
        Character c = NextTurn();
        int before = CommandTime("Goblin");
        UseSkill(c, "Shield Bash");
        Engine.Run(10);
        // StunTime is 60 plus 5 for each level of the hero.
        Assert.Equal(before + 60 + 5 * c.Level, CommandTime("Goblin"));

        for (c = NextTurn(); c != null; c = NextTurn())
            Click(102, 220);
        // The third line of the reward text is the dropped item's name.
        string item = ((AdventureDialogUI)UIManager.CurrentDialog).Text.Split('\n')[2];
        Assert.Contains(ItemGenerator.GetAllItems(), i => i.Name == item);
    }
}
