/*
 * Plays dungeon adventures through the same input a player would use. Enter puts a party on a
 * world object and clicks its Enter button. Button and ClickOn send clicks to the party panel or
 * to screen points projected from the dungeon camera, and run frames until each action is over.
 * Spawn, MoveParty and StepOnto place parts and parties straight onto cells, so a test can set up
 * a situation without searching for one. Every helper reads shared singletons (Game.World,
 * Dungeon.Instance, the AdventureManager's components), so Enter must run first in each test, and
 * the asserts check what the turns changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using DungeonGenerator;
using UnityEngine;
using Xunit;

// The dungeon jobs as the start runs them: a new game, a dungeon next to the home town, the party routed onto it
// with right clicks, Enter in its dialog, then the party panel's buttons and clicks on what the camera shows.
public class DungeonTests : NewGameTest
{
    // Counts the turn broadcasts (Game.BroadcastMessage reaches every root object).
    class TurnCounter : MonoBehaviour
    {
        /// <summary>
        /// Each counter goes up once per broadcast of its matching message.
        /// </summary>
        public int Player, Begin, Update, End;
        void UpdatePlayerTurn() { Player++; }
        void BeginTurn() { Begin++; }
        void UpdateTurn() { Update++; }
        void EndTurn() { End++; }
    }

    // Counts the left clicks that no GUI drawn before it took.
    class ClickProbe : MonoBehaviour
    {
        public int Clicks;
        /// <summary>
        /// The probe is created after the UI is already drawn, so it only sees a MouseUp that no
        /// earlier control used.
        /// </summary>
        void OnGUI() { if (Event.current.type == EventType.MouseUp) Clicks++; }
    }

    /// <summary>
    /// These properties read the singletons again on every access, so they pick up a dungeon that
    /// is rebuilt or a party that is replaced.
    /// </summary>
    static World World { get { return Game.World; } }
    static WorldParty Party { get { return World.Parties[0]; } }
    static Dungeon Dungeon { get { return Dungeon.Instance; } }
    static TurnManager Turns { get { return GameObject.Find("AdventureManager").GetComponent<TurnManager>(); } }
    static MissionManager Mission { get { return GameObject.Find("AdventureManager").GetComponent<MissionManager>(); } }
    static Transform Player { get { return Dungeon.GetActivePlayer(); } }
    static GridTransform At { get { return Player.GetComponent<GridTransform>(); } }

    static WorldParty NewParty(Point at)
    {
        // Six slots with only a Fighter filled. The party is then put on the world at the given
        // point.
        Party party = new Party(6);
        party.AddToParty(Fighter(), 0);
        return World.AssembleParty(party, at);
    }

    static Character Fighter()
    {
        return Character.CreatePlayer(ClassManager.Instance.FindClass("Fighter"), 1, null, PortraitManager.Instance.CreateSettings("Human", "Male"));
    }

    // A dungeon of the type next to the home town (or the given one), the party routed onto it, its dialog's Enter.
    static WorldObject Enter(string type, int parties = 1, WorldObject target = null)
    {
        WorldObject wo = target ?? PlaceNextToHome(type);
        Point p = wo.Position;
        // When a world object is given, the current party is placed straight onto it, the shroud
        // around it is removed, and the world view is centred on it, so its tile can be clicked.
        if (target != null)
        {
            Party.Position = p;
            World.RemoveShroud(p, 1, false);
            HexTileRenderer r = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
            r.View = r.TileToWorld(p);
        }
        // The extra parties wait on the same tile, one for each tower in a multi-tower dungeon.
        for (int i = 1; i < parties; ++i)
            NewParty(p);
        RouteTo(p);
        // The party is selected first if needed, so the tile click acts for it.
        if (GameObject.Find("WorldUI").GetComponent<WorldUI>().SelectedParty != Party)
        {
            Click(24, 216);
        }
        ClickTile(p, 0);
        // One frame runs so the dialog opened by the tile click is drawn. The click at (278, 208)
        // is its Enter button, and 8 frames then let the dungeon build.
        Engine.Frame();
        Engine.Click(278, 208);
        Engine.Run(8);
        return wo;
    }

    // The party panel's dungeon buttons; each action is played out as a turn.
    const float Forward = 178, Back = 218, Wait = 138, Swap = 98;
    /// <summary>
    /// Twenty frames are run so the move or turn animation can finish before the test reads the
    /// result. The x value picks the column and the constant picks the row: 218 with Forward turns
    /// left, and 298 with Forward turns right.
    /// </summary>
    static void Button(float x, float y)
    {
        Engine.Click(x, y);
        Engine.Run(20);
    }

    static Map FloorMap(Point p, out Point cell)
    {
        // The floor's map counts rows the other way from the dungeon's cells, so Y is flipped.
        // With a Height of 12, local row 0 is map row 11.
        Point local = Dungeon.WorldToFloor(p);
        cell = new Point(local.X, Dungeon.Height - 1 - local.Y);
        return Dungeon.GetFloor(p);
    }

    // The map's side for each GridDirection.
    static readonly Direction[] ToMap = { Direction.North, Direction.West, Direction.South, Direction.East };

    // Turns the party (LeftTurn button) until no wall is ahead.
    static void FaceOpenSide()
    {
        Point cell;
        Map map = FloorMap(At.Position, out cell);
        // Each press of 218 on the Forward row turns left, so at most three turns are needed when
        // some side is open.
        while (map[cell].HasWall(ToMap[(int)At.Direction]))
            Button(218, Forward);
    }


    // A click where the dungeon camera shows the point.
    static void ClickOn(Vector3 p)
    {
        Camera camera = Camera.main;
        // The point is moved into camera space, and then v.x / v.z and v.y / v.z project it onto
        // the screen.
        Vector3 v = Quaternion.Inverse(camera.transform.rotation) * (p - camera.transform.position);
        Rect r = camera.rect;
        // 0.57735 is tan 30°, for a 60° vertical field of view. w and h are the camera rect's
        // share of the 320 by 240 GUI screen.
        float tan = 0.57735f, w = r.width * 320, h = r.height * 240;
        // The y value is flipped because GUI y grows downward. Example: with rect (0, 0.2, 0.6,
        // 0.8), w and h are both 192, so a point straight ahead clicks at (96, 240 − 48 − 96) =
        // (96, 96).
        Button(r.x * 320 + (v.x / v.z / (tan * w / h) + 1) / 2 * w, 240 - r.y * 240 - (v.y / v.z / tan + 1) / 2 * h);
    }

    static Point Ahead { get { return At.Position + GridTransform.DirectionToPoint(At.Direction); } }

    // One of the style's parts (or a prefab of the Dungeon) put on a cell, as the dungeon builder places them.
    static T Spawn<T>(Transform part, Point cell) where T : Component
    {
        // The part is placed at the cell's centre, with x as X and z as Y, and hung under
        // DynamicObjects of tower 0, floor 0. That is also what Snapshot and saving go through.
        Transform t = (Transform)UnityEngine.Object.Instantiate(part, new Vector3(cell.X, 0, cell.Y), Quaternion.identity);
        t.parent = Dungeon.transform.FindChild("Tower 0").FindChild("Floor 0").FindChild("DynamicObjects");
        // One frame runs before the component is read.
        Engine.Frame();
        return t.GetComponent<T>();
    }

    // The dialog's buttons (GameUI.ShowDialog): Ok alone, or two options.
    const float Ok = 158, First = 138, Second = 178, DialogRow = 188;

    [Theory]
    [InlineData("Cave", 1, 1, MissionType.Clear)]
    [InlineData("Tower", 3, 1, MissionType.FindArtifact)]
    [InlineData("Monster", 1, 1, MissionType.ClearMini)]
    public void EnteringBuildsTheDungeonAndStartsTheAdventure(string type, int floors, int towers, MissionType mission)
    {
        Enter(type, towers);

        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Assert.Equal(new[] { floors, towers }, new[] { Dungeon.NumFloors, Dungeon.NumTowers });
        Assert.Equal(towers, Dungeon.Players.Count);
        Assert.All(Dungeon.Players, t => Assert.NotNull(t.GetComponent<PartyComponent>().Party));
        Assert.Same(Party.Party, Player.GetComponent<PlayerHud>().Party);
        Assert.Equal(mission, Mission.CurrentMission);
        Assert.Equal(TurnManager.TurnModes.Adventure, Turns.Mode);
        Assert.True(Dungeon.GetMonsterCount() > 0);
        Staircase[] stairs = Find<Staircase>();
        // Each floor above the first adds two stairs per tower: one up and one down.
        Assert.Equal((floors - 1) * towers * 2, stairs.Length);
        // Every staircase's destination must be at another staircase, so the stairs come in
        // matching pairs.
        Assert.All(stairs, s => Assert.Contains(stairs, o => Vector3.Distance(o.transform.position, s.Destination) < 0.01f));
        // None of these dungeon types puts a GroupType 1 monster on its top floor. The twin towers
        // test expects exactly one.
        Assert.Equal(0, Dungeon.GetMonsters(floors - 1).Cast<Transform>().Count(t => t.GetComponent<MonsterWander>().GroupType == 1));

        // With one party there is no Swap: nothing takes a click at its place.
        ClickProbe probe = new GameObject("Probe").AddComponent<ClickProbe>();
        Button(258, Swap);
        Assert.Equal(1, probe.Clicks);
    }

    [Fact]
    public void TwoPartiesFormedInTownEnterTheTwinTowersOnePerTowerAndSwapTheControls()
    {
        Point p = PlaceNextToHome("TwinTowers").Position;
        Click(22, 22);   // the town
        Engine.Run(2);
        Click(24, 216);  // the party's inventory
        Click(218, 18);  // Disband
        for (int i = 0; i < 2; ++i)
        {
            Click(24, 68);   // the first two heroes in town
            Click(24, 112);
            Click(298, 86);  // Party
        }
        Click(298, 46);  // World
        Engine.Run(2);
        Click(24, 216);
        RouteTo(p);
        Click(68, 216);
        RouteTo(p);
        ClickTile(p, 0); // the first party on the tile
        ClickTile(p, 0); // interacts
        Engine.Click(278, 208);
        Engine.Run(8);

        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Assert.Equal(new[] { 3, 2 }, new[] { Dungeon.NumFloors, Dungeon.NumTowers });
        // The order of the players follows the order of the world's parties, which is how Swap
        // moves through them.
        Assert.Equal(World.Parties.Select(wp => wp.Party), Dungeon.Players.Select(t => t.GetComponent<PartyComponent>().Party));
        Assert.Equal(MissionType.Clear, Mission.CurrentMission);
        // The twin towers top floor has one GroupType 1 monster, unlike the single-tower types.
        Assert.Equal(1, Dungeon.GetMonsters(2).Cast<Transform>().Count(t => t.GetComponent<MonsterWander>().GroupType == 1));

        // Swap hands the controls to the other party; its step moves it alone. A second Swap hands them back.
        Transform first = Player, second = Dungeon.Players[1];
        // The first party's cell and facing are saved as one string, to show later that the second
        // party's moves left it alone.
        string firstAt = At.Position + " " + At.Direction;
        Button(258, Swap);
        Assert.Same(second, Player);
        // After a Swap the camera follows the party that now has the controls.
        Assert.True(Vector3.Distance(second.position, Camera.main.transform.position) < 1);
        Point from = At.Position;
        FaceOpenSide();
        Button(258, Forward);
        Assert.NotEqual(from, At.Position);
        Assert.Equal(firstAt, first.GetComponent<GridTransform>().Position + " " + first.GetComponent<GridTransform>().Direction);
        Button(258, Swap);
        Assert.Same(first, Player);

        // With the second party brought onto the first one's floor, the first climbs its stairs: the floor left behind
        // stays active, so after a Swap its walls still stop the second party.
        Staircase up = Find<Staircase>().First(st => Dungeon.GetTowerFloorIndex(st.transform.position) == 0 && Dungeon.GetFloorIndex(st.Destination) == 1);
        // The stairs are unlocked so the climb is not stopped by a missing key.
        up.Locked = false;
        FaceOpenSide();
        // The cell ahead of the first party, on floor 0, is where the second party will stand.
        Point spot = Ahead;
        // The first party goes onto the stairs. After a Swap the second party goes to the saved
        // spot, and a second Swap gives the controls back for the climb.
        MoveParty(new Point((int)up.transform.position.x, (int)up.transform.position.z));
        Button(258, Swap);
        MoveParty(spot);
        Button(258, Swap);
        ClickOn(up.transform.position + new Vector3(0, 0.4f, 0) + Player.forward * 0.2f);
        Button(Second, DialogRow);
        Assert.Equal(1, Dungeon.GetFloorIndex(At.Position));
        Button(258, Swap);
        Point cell;
        Map map = FloorMap(spot, out cell);
        // The second party turns until a wall of floor 0 is ahead, so the step that follows can
        // only be stopped by that wall.
        while (!map[cell].HasWall(ToMap[(int)At.Direction]))
            Button(218, Forward);
        Button(258, Forward);
        // The party has not moved, so the walls of the floor it was left on still block after the
        // first party went up.
        Assert.Equal(spot, At.Position);
    }

    [Fact]
    public void CrystalTowersAreClimbedTogetherOnePartyPerTower()
    {
        List<CrystalTowerWorldObject> crystals = World.Objects.OfType<CrystalTowerWorldObject>().ToList();
        foreach (CrystalTowerWorldObject c in crystals)
        {
            // Every crystal tower is reset to not cleared. Every tower except crystals[1] gets a
            // waiting party, and the current party enters crystals[1].
            c.Cleared = false;
            if (c != crystals[1])
                NewParty(c.Position);
        }
        Enter(null, 1, crystals[1]);

        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Assert.Equal(crystals.Count, Dungeon.NumTowers);
        // The towers follow the order of the crystals in the world, each one manned by the party
        // standing on it.
        Assert.Equal(crystals.Select(c => World.FindParty(c.Position).Party), Dungeon.Players.Select(t => t.GetComponent<PartyComponent>().Party));
        Assert.Same(Party.Party, Player.GetComponent<PlayerHud>().Party);
        Assert.Equal(MissionType.FindArtifact, Mission.CurrentMission);

        LeaveThroughTheEntrance();
        Assert.Equal(GameMode.World, Game.CurrentMode);
        // After leaving, no crystal has an active party, and the crystal that was entered can be
        // used again.
        Assert.All(crystals, c => Assert.Equal(-1, c.ActiveParty));
        Assert.True(crystals[1].Interact());
        Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
    }

    [Fact]
    public void EachMoveTurnOrWaitIsATurnAndMonstersWander()
    {
        // A party of six: the fifth and sixth portraits leave strafe left and back free.
        Party.Party.AddToParty(Fighter());
        Party.Party.AddToParty(Fighter());
        Enter("Cave");
        TurnCounter turns = new GameObject("Counter").AddComponent<TurnCounter>();
        Point start = At.Position;
        GridDirection facing = At.Direction;
        // A step back from the start does not move the party.
        Button(258, Back);
        Assert.Equal(start, At.Position);
        // The turn is animated: on the way the party faces between its old and new heading.
        Vector3 heading = Player.forward;
        // Engine.Click is used without Button's 20 frames so each frame of the turn can be
        // sampled.
        Engine.Click(218, Forward);
        List<Vector3> turning = new List<Vector3>();
        for (int i = 0; i < 20; ++i)
        {
            Engine.Frame();
            turning.Add(Player.forward);
        }
        // A left turn adds 1 to GridDirection, wrapping from 3 back to 0.
        Assert.Equal((GridDirection)(((int)facing + 1) % 4), At.Direction);
        // Some sampled heading is within 60° of both the old and the new heading, which means it
        // was caught partway through the turn.
        Assert.Contains(turning, f => Vector3.Dot(f, heading) > 0.5f && Vector3.Dot(f, Player.forward) > 0.5f);
        Assert.Equal(start, At.Position);

        FaceOpenSide();
        Point ahead = At.Position + GridTransform.DirectionToPoint(At.Direction);
        Button(258, Forward);
        Assert.Equal(ahead, At.Position);
        // The party's world x and z match its grid cell.
        Assert.Equal(new Vector2(ahead.X, ahead.Y), new Vector2(Player.position.x, Player.position.z));
        Button(258, Back);
        Assert.Equal(start, At.Position);
        // Stepping back onto the start opens its interaction. The first dialog button dismisses it
        // and play returns to adventure.
        Assert.Equal(TurnManager.TurnModes.Interact, Turns.Mode);
        Button(138, 188);
        Assert.Equal(TurnManager.TurnModes.Adventure, Turns.Mode);
        Button(298, Forward); // turned right, the open side is on the left
        Button(218, Back);    // strafe left
        Assert.Equal(ahead, At.Position);

        // Each wandering monster's cell and facing are recorded, to find out whether any of them
        // acts during the four Waits.
        var before = Find<MonsterWander>().Select(m => m.GetComponent<GridTransform>()).ToDictionary(g => g, g => g.Position + " " + g.Direction);
        int actions = turns.Player;
        for (int i = 0; i < 4; ++i)
            Button(258, Wait);
        Assert.Equal(actions + 4, turns.Player);
        // Every player turn brings exactly one Begin, one Update and one End broadcast.
        Assert.Equal(new[] { turns.Player, turns.Player, turns.Player }, new[] { turns.Begin, turns.Update, turns.End });
        Assert.Contains(before, m => m.Value != m.Key.Position + " " + m.Key.Direction);
        Assert.Equal(ahead, At.Position);
    }

    [Fact]
    public void AMonsterFacingThePartyStartsABattle()
    {
        Enter("Cave");
        FaceOpenSide();
        Point ahead = At.Position + GridTransform.DirectionToPoint(At.Direction);
        MonsterWander monster = Find<MonsterWander>().First();
        // The monster's MoveRate is raised, and it is placed in the cell ahead and turned to face
        // the party (direction + 2 mod 4), so one Wait is enough for it to notice.
        monster.MoveRate = 1000;
        GridTransform m = monster.GetComponent<GridTransform>();
        // The grid manager and the world position are updated separately so the grid and the scene
        // agree.
        Dungeon.GetComponent<BlockGridManager>().MoveTo(m, m.Position, ahead);
        monster.transform.position = new Vector3(ahead.X, 0, ahead.Y);
        monster.GetComponent<BlockMoveController>().ForceDirectionImmediate((GridDirection)(((int)At.Direction + 2) % 4));

        Button(258, Wait);
        Assert.Equal(TurnManager.TurnModes.Battle, Turns.Mode);
        Assert.Contains(monster.gameObject, Turns.BattleManager.EnemyObjects);
    }

    [Fact]
    public void AnItemThatDoesNotInteractLetsTheTurnEnd()
    {
        Enter("Cave");
        FaceOpenSide();
        GameObject rubble = new GameObject("Rubble");
        // A bare object on the Item layer is registered in the cell ahead. It has no interaction,
        // so stepping onto it must still finish the move and end the turn once.
        rubble.layer = (int)GameManager.Layers.Item;
        GridTransform cell = rubble.AddComponent<GridTransform>();
        cell.Position = Ahead;
        Dungeon.GetComponent<BlockGridManager>().Register(cell);
        TurnCounter turns = new GameObject("Counter").AddComponent<TurnCounter>();
        Button(258, Forward);
        Assert.Equal(cell.Position, At.Position);
        Assert.Equal(1, turns.End);
    }

    // Onto a cell, as the stairs move a party.
    static void MoveParty(Point cell)
    {
        // Like in the monster test, the grid cell and the world position are both set, and one
        // frame lets the move register.
        Dungeon.GetComponent<BlockGridManager>().MoveTo(At, At.Position, cell);
        Player.position = new Vector3(cell.X, 0, cell.Y);
        Engine.Frame();
    }

    // Steps off the entrance and back onto it: its dialog; Leave.
    static void LeaveThroughTheEntrance()
    {
        // The party must be on the entrance. It steps off and back on, which opens the entrance
        // dialog, and the second button there leaves.
        FaceOpenSide();
        Button(258, Forward);
        Button(258, Back);
        Button(Second, DialogRow);
        Engine.Run(3);
    }

    [Fact]
    public void TrapsSpringUnderfootOrAreDisarmedWithAClick()
    {
        Enter("Cave");
        FaceOpenSide();
        // This adds up the HP of the living members, so damage to anyone shows.
        Func<int> hp = () => Party.Party.LivingMembers.Sum(c => c.Stats.HP);
        int full = hp();
        Trap trap = Spawn<Trap>(Dungeon.Style.FindPartByName("SpikeTrap"), Ahead);
        Button(258, Forward);
        Assert.True(trap.Sprung);
        Assert.True(hp() < full);

        // Two left turns face the party back the way it came, and the second trap goes ahead in
        // that direction.
        Button(218, Forward);
        Button(218, Forward);
        Trap other = Spawn<Trap>(Dungeon.Style.FindPartByName("SpikeTrap"), Ahead);
        int before = hp();
        ClickOn(other.transform.position);
        // A clicked trap ends up either sprung or disarmed, never both. The party loses HP only
        // when it was sprung.
        Assert.NotEqual(other.Sprung, other.Disarmed);
        Assert.Equal(other.Sprung, hp() < before);
    }

    [Fact]
    public void ChestsAndClutterGiveTheirTreasureOnAClick()
    {
        Enter("Cave");
        FaceOpenSide();
        Treasure chest = Spawn<Treasure>(Dungeon.TreasureMedium, Ahead);
        chest.ChooseTreasure(1, 1);
        int gold = World.Resources.Gold;
        // The click aims 0.4 above the chest's base so it hits the chest model.
        ClickOn(chest.transform.position + new Vector3(0, 0.4f, 0));
        Assert.Equal("Treasure!", ((AdventureDialogUI)UIManager.CurrentDialog).Title);
        Button(Ok, DialogRow);
        Assert.True(World.Resources.Gold > gold);
        // The comparison uses Unity's equality on objects, which is true once the chest has been
        // destroyed.
        Assert.True(chest == null);

        Clutter barrel = Spawn<Clutter>(Dungeon.Style.Clutter[0], Ahead);
        gold = World.Resources.Gold;
        // Each stack counts StackCount + 1, so one more item adds exactly 1 whether it starts a
        // new stack or joins one.
        int items = Game.Inventory.Items.Sum(i => i.StackCount + 1);
        ClickOn(barrel.transform.position + new Vector3(0, 0.15f, 0));
        Button(Ok, DialogRow);
        Assert.True(World.Resources.Gold > gold);
        Assert.Equal(items + 1, Game.Inventory.Items.Sum(i => i.StackCount + 1));
        Assert.Equal(TurnManager.TurnModes.Adventure, Turns.Mode);
    }

    [Fact]
    public void DoorsOpenWithAClickAndASwitchUnlocksItsDoor()
    {
        Enter("Cave");
        FaceOpenSide();
        // For North or South (even values) the door is turned 90° so it spans the side the party
        // faces.
        Quaternion across = Quaternion.AngleAxis((int)At.Direction % 2 == 0 ? 90 : 0, Vector3.up);
        // This is the middle of the side ahead, half a cell forward and 0.5 up.
        Vector3 between = Player.position + Player.forward * 0.5f + new Vector3(0, 0.5f, 0);
        Door door = Spawn<Door>(Dungeon.Style.Parts.PartDoor, At.Position);
        door.transform.position = between;
        door.transform.rotation = across;
        Point start = At.Position;
        Button(258, Forward);
        // The closed door blocks the step. Clicking it opens it, and only then does the same step
        // succeed.
        Assert.Equal(start, At.Position);
        ClickOn(between);
        Assert.True(door.IsOpen);
        Button(258, Forward);
        Assert.Equal(start + GridTransform.DirectionToPoint(At.Direction), At.Position);

        // The locked door goes on the side behind the party. It shares trigger 5 with the switch
        // placed ahead.
        MovingDoor locked = Spawn<MovingDoor>(Dungeon.Style.Parts.LockedDoor, At.Position);
        locked.transform.position = Player.position - Player.forward * 0.5f + new Vector3(0, 0.5f, 0);
        locked.transform.rotation = across;
        locked.Locked = true;
        locked.TriggerId = 5;
        FaceOpenSide();
        Switch lever = Spawn<Switch>(Dungeon.Style.Parts.FloorSwitch, Ahead);
        lever.TriggerId = 5;
        ClickOn(lever.transform.position);
        // Flipping the switch fires trigger 5, which unlocks and opens the matching door.
        Assert.True(lever.State);
        Assert.False(locked.Locked);
        Assert.True(locked.IsOpen);
    }

    [Fact]
    public void StairsTakeThePartyToTheNextFloor()
    {
        Enter("Tower");
        Staircase up = Find<Staircase>().First(st => Dungeon.GetFloorIndex(st.transform.position) == 0);
        Point cell = new Point((int)up.transform.position.x, (int)up.transform.position.z);
        MoveParty(cell);
        // The stairs are clicked 0.4 up and a little toward the party's facing, which opens their
        // interaction.
        ClickOn(up.transform.position + new Vector3(0, 0.4f, 0) + Player.forward * 0.2f);
        Assert.Equal(TurnManager.TurnModes.Interact, Turns.Mode);
        Button(Second, DialogRow);
        Assert.Equal(new Point((int)up.Destination.x, (int)up.Destination.z), At.Position);
        Assert.Equal(1, Dungeon.GetFloorIndex(At.Position));
        // The floor the party reached has its monsters active, and the floor it left has them
        // switched off.
        Assert.True(Dungeon.GetMonsters(1).GetChild(0).gameObject.activeSelf);
        Assert.False(Dungeon.GetMonsters(0).GetChild(0).gameObject.activeSelf);
        Assert.Equal(TurnManager.TurnModes.Adventure, Turns.Mode);
    }

    // A misc part ahead, the party steps onto it and clicks it (the pillar and the fountain) or meets its dialog (the jammer).
    static T StepOnto<T>(string part) where T : AdventureDialog
    {
        FaceOpenSide();
        // The part is spawned ahead and stepped onto. If its dialog has not opened from the step,
        // the part is clicked as well.
        T t = Spawn<T>(Dungeon.Style.FindPartByName(part), Ahead);
        Button(258, Forward);
        if (!t.Active)
            ClickOn(t.transform.position + new Vector3(0, 0.4f, 0) + Player.forward * 0.2f);
        return t;
    }

    [Fact]
    public void TheFountainRefreshesTheParty()
    {
        Enter("Cave");
        Character hurt = (Character)Party.Party.Leader;
        // The leader is left at 1 HP, so only the fountain can bring it back to full.
        hurt.Stats.HP = 1;
        Fountain fountain = StepOnto<Fountain>("Fountain");
        Button(Second, DialogRow);
        Assert.Equal(hurt.Stats.MaxHP, hurt.Stats.HP);
        Assert.True(fountain == null);
    }

    [Fact]
    public void TheItemPillarGivesItsItem()
    {
        Enter("Cave");
        ItemPillar pillar = StepOnto<ItemPillar>("ItemPillar");
        Button(Second, DialogRow);
        Button(Ok, DialogRow);
        // The inventory holds exactly one item with the pillar's item name, and it is a different
        // object from the pillar's own item.
        Assert.NotSame(pillar.Item, Game.Inventory.Items.Single(i => i.name == pillar.Item.name));
    }

    [Fact]
    public void TheArtifactPillarKeepsItsArtifactFromAPartyWithoutTheRequiredItem()
    {
        Enter("Cave");
        ArtifactPillar pillar = StepOnto<ArtifactPillar>(Dungeon.Style.Artifact.name);
        Item key = ScriptableObject.CreateInstance<Item>();
        key.BaseName = "Key";
        // The pillar asks for a new Key item that the party does not have. Taking the artifact
        // then ends with no dialog and the pillar still standing.
        pillar.RequiredItems.Add(key);
        Button(Second, DialogRow);
        Assert.Null(UIManager.CurrentDialog);
        Assert.True(pillar != null);
    }

    [Fact]
    public void AMapJammerJamsTheMapUntilBroken()
    {
        Enter("Cave");
        MapUI map = Player.GetComponent<MapUI>();
        // the test the map's OnGUI makes to show "The map is jammed" instead of the explored cells
        Func<bool> jammed = () => (bool)typeof(MapUI).GetMethod("IsJammed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(map, null);
        // After this button the map component is enabled and not jammed.
        Button(298, Wait);
        Assert.True(map.enabled);
        Assert.False(jammed());
        StepOnto<MapJammer>("MapJammer");
        Assert.True(jammed());
        // The jammer opens its dialog by itself, and its second button breaks it.
        Button(Second, DialogRow);
        Assert.False(jammed());
    }

    static void KillMonsters()
    {
        // Every member of every wandering group is set to 0 HP. The Wait that follows lets the
        // turn act on it.
        foreach (MonsterWander group in Find<MonsterWander>())
        {
            foreach (Creature c in group.GetComponent<PartyComponent>().Party.Members)
                c.Stats.HP = 0;
        }
    }

    [Theory]
    [InlineData("Crystal Mine")]
    [InlineData("Monster")]
    [InlineData("Crypt")]
    [InlineData("Tower")]
    public void CompletingTheMissionRewardsThePartyAndTheWorldMapTakesOver(string type)
    {
        WorldObject target = Enter(type);
        int gold = World.Resources.Gold;
        // How the mission is completed depends on its type. KillCreature removes the first monster
        // of the last floor, FindArtifact takes the artifact, and any other type kills every
        // monster.
        switch (Mission.CurrentMission)
        {
            case MissionType.KillCreature:
                UnityEngine.Object.Destroy(Dungeon.GetMonsters(Dungeon.NumFloors - 1).GetChild(0).gameObject);
                Button(258, Wait);
                break;
            case MissionType.FindArtifact:
                StepOnto<ArtifactPillar>(Dungeon.Style.Artifact.name);
                Button(Second, DialogRow);
                Button(Ok, DialogRow);
                Assert.Contains(Game.Inventory.Items, i => i.name == "Crystal Shard");
                break;
            default:
                KillMonsters();
                Button(258, Wait);
                break;
        }
        Assert.Equal("Mission Complete!", ((AdventureDialogUI)UIManager.CurrentDialog).Title);
        Button(Ok, DialogRow);
        Assert.True(World.Resources.Gold > gold);
        // For Tower, a step back comes before its dialog's second button, which leaves. A Crypt
        // needs no leaving step at all.
        if (type == "Tower")
            Button(258, Back);
        if (type != "Crypt")
        {
            Assert.Equal("Mission Completed", Mission.GetMissionText());
            if (type != "Tower")
                LeaveThroughTheEntrance();
            else
                Button(Second, DialogRow);
        }
        Engine.Run(3);

        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.True(GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled);
        // After leaving, the dungeon has no players and no children, and the party stands on the
        // target again.
        Assert.Null(Dungeon.Players);
        Assert.Equal(0, Dungeon.transform.childCount);
        // A dungeon object stays on the world marked Cleared, and any other kind of object is
        // removed.
        Assert.True(target is DungeonWorldObject ? ((DungeonWorldObject)target).Cleared : !World.Objects.Contains(target));
        Assert.Equal(target.Position, Party.Position);
    }

    static string Snapshot()
    {
        // Every dynamic object and monster is listed with its name, x and z, rotation, and living
        // member count. The list is sorted, so comparing snapshots does not depend on their order
        // in the scene.
        return string.Join("\n", Dungeon.transform.GetComponentsInChildren<Transform>()
            .Where(t => t.parent != null && (t.parent.name == "DynamicObjects" || t.parent.name == "Monsters"))
            .Select(t => t.name + " " + t.position.x + "," + t.position.z + " " + t.rotation.y + " " + (t.GetComponent<PartyComponent>() ? t.GetComponent<PartyComponent>().Party.NumLivingMembers : 0))
            .OrderBy(n => n));
    }

    [Fact]
    public void ADungeonLeftUnfinishedIsTheSameWhenEnteredAgain()
    {
        WorldObject cave = Enter("Cave");
        MonsterWander killed = Find<MonsterWander>().First();
        // One group is killed before leaving, so re-entering must restore that group with 0 living
        // members.
        foreach (Creature c in killed.GetComponent<PartyComponent>().Party.Members)
            c.Stats.HP = 0;
        FaceOpenSide();
        Button(258, Forward);
        Button(258, Back);
        // The snapshot is taken while the entrance dialog is open, just before Leave.
        string before = Snapshot();
        // The visibility array is cloned so the copy stays as it was when the dungeon state
        // changes.
        bool[] explored = (bool[])Dungeon.GetComponent<BlockGridManager>().Visibility.Clone();
        Button(Second, DialogRow);
        Engine.Run(3);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.False(((DungeonWorldObject)cave).Cleared);

        Enter(null, 1, cave);
        Assert.Equal(GameMode.Adventure, Game.CurrentMode);
        Assert.Equal(before, Snapshot());
        Assert.Equal(explored, Dungeon.GetComponent<BlockGridManager>().Visibility);
    }

    [Fact]
    public void ASavedObjectThatTheStyleLacksIsSkippedAndTheRestLoads()
    {
        // The save's first dynamic object is renamed to a part that the style lacks: it is left out, the rest loads.
        Enter("Cave");
        Func<string> levels = () => string.Join(",", Dungeon.GetComponentsInChildren<MonsterWander>()
            .SelectMany(m => m.GetComponent<PartyComponent>().Party.Members).Select(c => c.Name + " " + c.Level));
        List<string> before = Snapshot().Split('\n').ToList();
        string monsters = levels();
        StringWriter saved = new StringWriter();
        // The dungeon is saved to a string with the flag set to true.
        Dungeon.SaveDungeon(new XmlTextWriter(saved), true);
        // The regex keeps everything up to type=" in the first DynamicObject element. The count of
        // 1 swaps only that one type for Statue.
        Regex first = new Regex("(<DynamicObject [^>]*type=\")[^\"]+");
        Dungeon.LoadDungeon(new XmlTextReader(new StringReader(first.Replace(saved.ToString(), "$1Statue", 1))));

        List<string> after = Snapshot().Split('\n').ToList();
        // Exactly one entry is lost, and every entry that remains was there before.
        Assert.Equal(before.Count - 1, after.Count);
        Assert.Subset(new HashSet<string>(before), new HashSet<string>(after));
        // The monsters' names and levels come back unchanged.
        Assert.Equal(monsters, levels());
    }

    [Fact]
    public void TheKeysOfTheTripleTowersStairsLieInEitherNeighbouringTower()
    {
        Enter("TripleTowers", 3);
        // The locked stairs up, and the tower of each one's key counted from the stairs' tower.
        Staircase[] up = Dungeon.GetComponentsInChildren<Staircase>()
            .Where(s => s.Locked && Dungeon.GetFloorIndex(s.Destination) > Dungeon.GetFloorIndex(s.transform.position)).ToArray();
        Switch[] keys = Dungeon.GetComponentsInChildren<Switch>();
        // Adding 3 keeps the difference positive before % 3. Example: a key in tower 0 for stairs
        // in tower 2 gives (0 − 2 + 3) % 3 = 1.
        var offsets = up.Select(s => (Dungeon.GetTowerIndex(keys.Single(k => k.TriggerId == s.TriggerId).transform.position) - Dungeon.GetTowerIndex(s.transform.position) + 3) % 3);
        // Both neighbouring towers hold keys for some of the stairs.
        Assert.Equal(new[] { 1, 2 }, offsets.Distinct().OrderBy(o => o));
    }

    [Fact]
    public void AWipedPartyLeavesATombstoneThatReturnsItsHeroesToTown()
    {
        WorldObject cave = Enter("Cave");
        WorldParty lost = Party;
        List<string> heroes = lost.Party.ActiveMembers.Select(c => c.Name).ToList();
        // Every active member is set to 0 HP, so the next Wait wipes the party.
        foreach (Creature c in lost.Party.ActiveMembers)
            c.Stats.HP = 0;
        Button(258, Wait);
        Engine.Run(3);
        Assert.Equal(GameMode.World, Game.CurrentMode);
        Assert.DoesNotContain(lost, World.Parties);
        // The wiped party is gone from the world, and a world-object dialog opens, which the click
        // at (278, 208) closes.
        Assert.IsType<WorldObjectUI>(UIManager.CurrentDialog);
        Engine.Click(278, 208);
        Engine.Run(2);

        // A new party is formed at the first town and goes back into the same cave.
        NewParty(World.Towns.First().Position);
        Enter(null, 1, cave);
        Tombstone stone = Find<Tombstone>().Single();
        // The tombstone holds the lost heroes, in the order of the party.
        Assert.Equal(heroes, stone.Characters.Select(c => c.Name));
        MoveParty(stone.GetComponent<GridTransform>().Position);
        // Waiting on the tombstone's cell opens its dialog. After Ok the tombstone is destroyed,
        // and every lost hero is found among the town's heroes.
        Button(258, Wait);
        Button(Ok, DialogRow);
        Assert.True(stone == null);
        Assert.Subset(new HashSet<string>(World.Towns.First().Heroes.Where(h => h != null).Select(h => h.Name)), new HashSet<string>(heroes));
    }
}
