/*
 * Reads a start mode and a list of steps from the command line, builds the matching scene, starts
 * or loads a game the way the main menu would, runs the steps in order, then prints "[State]"
 * lines describing the result. Every argument is checked before anything is built, so a bad
 * argument only prints the usage line and returns 1. The printed state depends on the mode: the
 * randomizer prints its dungeon, the intro prints its running events, and a game prints its world,
 * towns, screens and dungeon once a world with parties exists. PlayerPrefs are written last.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The start: plays the part of Unity's player and of the main menu, then runs the steps given on the command line.
public static class Program
{
    const string Usage = "usage: dotnet run --project player -- (new [WORLD_ID] | load SLOT | randomizer | intro) [frames N | click X Y | rclick X Y | key NAME]...";

    public static int Main(string[] args)
    {
        int slot = 0, world = 0;
        bool seeded = args.Length > 1 && args[0] == "new" && int.TryParse(args[1], out world);
        // i becomes the index of the first step argument, or -1 for an unknown mode. For example,
        // "new 5 frames 10" sets seeded and gives 2, "new frames 10" fails to parse a world and
        // gives 1, and "load x" gives -1. With no arguments at all it gives -1, so the later
        // args[0] reads only happen when a mode is present.
        int i = args.Length > 0 && args[0] == "new" ? (seeded ? 2 : 1) : args.Length > 0 && (args[0] == "randomizer" || args[0] == "intro") ? 1 : args.Length > 1 && args[0] == "load" && int.TryParse(args[1], out slot) ? 2 : -1;
        List<Action> steps = new List<Action>();
        // Each pass consumes two or three arguments. An unrecognised token sets i to -1, which
        // ends the loop and leads to the usage exit. When i reaches args.Length exactly, every
        // argument was used.
        while (i > 0 && i < args.Length)
        {
            // These are declared inside the loop body, so each lambda captures its own variables
            // and keeps that step's values, rather than the last parsed ones.
            int frames;
            float x, y;
            KeyCode key;
            // Zero frames is accepted as a step; negative counts fall through to the usage error.
            if (args[i] == "frames" && i + 1 < args.Length && int.TryParse(args[i + 1], out frames) && frames >= 0)
            {
                steps.Add(() => Engine.Run(frames));
                i += 2;
            }
            else if ((args[i] == "click" || args[i] == "rclick") && i + 2 < args.Length && TryParse(args[i + 1], out x) && TryParse(args[i + 2], out y))
            {
                // 0 is the left button and 1 the right, following Unity's mouse button numbering.
                int button = args[i] == "rclick" ? 1 : 0;
                steps.Add(() => Engine.Click(x, y, button));
                i += 3;
            }
            else if (args[i] == "key" && i + 1 < args.Length && Enum.TryParse(args[i + 1], true, out key) && Enum.IsDefined(key))
            {
                steps.Add(() => Engine.PressKey(key));
                i += 2;
            }
            else
            {
                i = -1;
            }
        }
        if (i < 0)
        {
            Console.Error.WriteLine(Usage);
            return 1;
        }
        // Stays null outside intro mode, and that null is what skips the intro report below.
        IntroAnimationPlayer intro = null;
        if (args[0] == "randomizer")
        {
            SceneBuilder.BuildRandomizer();
        }
        else if (args[0] == "intro")
        {
            intro = SceneBuilder.BuildIntro();
        }
        else
        {
            SceneBuilder.Build();
            // What the main menu would do; like any exception thrown from a script, a failure is logged and play goes on.
            try
            {
                if (args[0] == "new")
                {
                    if (seeded)
                    {
                        // The id must be set before NewGame so the new world is built with it.
                        FlowController.Instance.WorldSettings.Id = world;
                    }
                    FlowController.Instance.NewGame();
                }
                else
                {
                    // LoadGame and SaveSlot must both be set before StartGame reads them.
                    FlowController.Instance.LoadGame = true;
                    FlowController.Instance.SaveSlot = slot;
                    FlowController.Instance.StartGame();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        // Steps run only after the scene is active and the game has started, in command-line
        // order.
        foreach (Action step in steps)
        {
            step();
        }
        if (args[0] == "randomizer")
        {
            Dungeon dungeon = Dungeon.Instance;
            Vector3 camera = Camera.main.transform.position;
            // One is subtracted because GetComponentsInChildren also returns the dungeon's own
            // Transform, so only child parts are counted.
            Console.WriteLine("[State] dungeon " + dungeon.Style + " " + dungeon.Width + " x " + dungeon.Height + " x " + dungeon.NumFloors + " floor(s), " + (dungeon.GetComponentsInChildren<Transform>().Length - 1) + " parts, camera at " + camera.x + "," + camera.y + "," + camera.z);
        }
        if (intro != null)
        {
            IntroEvent[] playing = intro.GetComponentsInChildren<IntroEvent>();
            foreach (IntroEvent e in playing)
            {
                // Text events add their quoted text and image events add their image name; other
                // event types print only their type name.
                Console.WriteLine("[State] playing " + e.GetType().Name + (e is IntroEventText ? " \"" + ((IntroEventText)e).Text + "\"" : e is IntroEventImage ? " " + ((IntroEventImage)e).ImageName : ""));
            }
            // A paused player reports "waiting"; an unpaused one with no events left reports
            // "ended".
            Console.WriteLine("[State] intro " + (intro.Paused ? "waiting" : playing.Length == 0 ? "ended" : "playing"));
        }
        if (Game.World != null && Game.World.Parties != null)
        {
            // Each inventory entry counts as StackCount + 1, so an entry with StackCount 0 counts
            // 1 and one with StackCount 2 counts 3.
            Console.WriteLine("[State] mode " + Game.CurrentMode + ", turn " + Game.World.Turn + ", gold " + Game.World.Resources.Gold + ", crystal " + Game.World.Resources.Crystal + ", items " + Game.Inventory.Items.Sum(item => item.StackCount + 1));
            foreach (WorldParty wp in Game.World.Parties)
            {
                // The destination printed is the last point of the party's path, and only when a
                // path is set.
                Console.WriteLine("[State] party " + wp.Index + " at " + wp.Position + ", MP " + wp.MovementPoints + "/" + wp.MaxMovementPoints + (wp.Path != null ? ", path to " + wp.Path.Path[wp.Path.Path.Count - 1] : "") + ", heroes " + string.Join(", ", wp.Party.ActiveMembers.Select(c => c.Name)));
            }
            foreach (Quest q in QuestManager.Instance.Quests)
            {
                Console.WriteLine("[State] quest " + Describe(q));
            }
            foreach (Town town in Game.World.Towns.Where(t => t.Owned))
            {
                // Empty building slots print as "-". Recruits are gathered from every town hall
                // building in the town.
                Console.WriteLine("[State] town " + town.Name + " at " + town.Position + ": " + string.Join(", ", town.Buildings.Select(b => b == null ? "-" : b.Type.Name + " Lv" + b.Level)) + "; in town " + string.Join(", ", town.Heroes.Where(h => h != null).Select(h => h.Name)) + "; recruits " + string.Join(", ", town.Buildings.OfType<BuildingTownHall>().SelectMany(h => h.Recruits).Select(h => h.Name)));
                // The heroes listed are the active members of every party standing on the town's
                // tile, followed by the heroes kept inside the town.
                foreach (Character c in Game.World.FindParties(town.Position).SelectMany(wp => wp.Party.ActiveMembers).Concat(town.Heroes.Where(h => h != null)))
                {
                    Console.WriteLine("[State] hero " + c.Name + " (" + c.Class.Name + " Lv" + c.Level + ") HP " + c.Stats.HP + "/" + c.Stats.MaxHP + " ATK " + c.Stats.Attack + " DEF " + c.Stats.Defense + ", wears " + string.Join(", ", Enumerable.Range(0, (int)EquipmentSlots.Count).Select(i => c.Equipment.GetItem((EquipmentSlots)i)).Where(item => item != null).Select(item => item.Name)) + ", skills " + string.Join(", ", c.Skills.Select(sk => sk.Name)));
                }
            }
            HexTileRenderer renderer = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
            // "open" lists enabled behaviours on instantiated copies (names ending in "(Clone)").
            // Dialogs are excluded because they print on their own lines, and so is any behaviour
            // whose camera is set. A PlayerHud adds its mode.
            if (Game.CurrentMode == GameMode.World)
                Console.WriteLine("[State] world screen " + (GameObject.Find("WorldUI").GetComponent<WorldUI>().enabled ? "on" : "off") + ", view " + renderer.View.x + "," + renderer.View.y + " zoom " + renderer.Magnification + ", open: " + string.Join(", ", UnityEngine.Object.FindSceneObjectsOfType(typeof(MonoBehaviour)).Cast<MonoBehaviour>()
                    .Where(b => b.enabled && b.gameObject.name.EndsWith("(Clone)") && !(b is UIDialog) && b.camera == null).Select(b => b.GetType().Name + (b is PlayerHud ? " " + ((PlayerHud)b).Mode : ""))));
            if (Game.CurrentMode == GameMode.Town)
                Console.WriteLine("[State] town screen " + (GameObject.Find("TownUI").GetComponent<TownUI>().enabled ? "on" : "off") + ", camera at " + Camera.main.transform.position.x + "," + Camera.main.transform.position.z);
            // Disabled dialogs are listed too, and marked as such.
            foreach (UIDialog dialog in UnityEngine.Object.FindSceneObjectsOfType(typeof(UIDialog)))
            {
                Console.WriteLine("[State] dialog " + dialog.name + (dialog.enabled ? "" : " (disabled)"));
            }
            Dungeon dungeon = Dungeon.Instance;
            // The dungeon lines only print while the dungeon has a Players list.
            if (dungeon.Players != null)
            {
                GameObject adventure = GameObject.Find("AdventureManager");
                Console.WriteLine("[State] dungeon " + dungeon.Style.name + " Lv" + dungeon.Level + ", " + dungeon.NumTowers + " tower(s) x " + dungeon.NumFloors + " floor(s), " + dungeon.GetMonsterCount() + " monster group(s), mission " + adventure.GetComponent<MissionManager>().CurrentMission + " (" + adventure.GetComponent<MissionManager>().GetMissionText() + "), turn mode " + adventure.GetComponent<TurnManager>().Mode);
                foreach (Transform t in dungeon.Players)
                {
                    GridTransform g = t.GetComponent<GridTransform>();
                    // The tile ahead is the position plus one step in the facing direction. Its
                    // objects come from those registered with the BlockGridManager.
                    Point ahead = g.Position + GridTransform.DirectionToPoint(g.Direction);
                    Console.WriteLine("[State] dungeon party at " + g.Position + " facing " + g.Direction + " on floor " + dungeon.GetFloorIndex(g.Position) + (t.GetComponent<PlayerHud>().enabled ? " (active)" : "") + ", HP " + string.Join("/", t.GetComponent<PartyComponent>().Party.ActiveMembers.Select(c => c.Stats.HP)) + ", ahead: " + string.Join(", ", dungeon.GetComponent<BlockGridManager>().FindObjects(ahead).Select(o => o.name)));
                }
            }
            // Only sites where some party currently stands are reported.
            foreach (DungeonWorldObject d in Game.World.Objects.OfType<DungeonWorldObject>().Where(o => Game.World.FindParty(o.Position) != null))
            {
                Console.WriteLine("[State] dungeon site " + d.Name + " at " + d.Position + (d.Cleared ? ", cleared" : ", not cleared") + (d.ActiveParty != -1 ? ", entered" : ""));
            }
        }
        PlayerPrefs.Save(); // as Unity's player writes them on quit
        return 0;
    }

    // A quest as the quest log would show it: its text, the stage it is at, the phases done, the turns left.
    static string Describe(Quest q)
    {
        // Each cast leaves null unless q is that kind of quest, so a quest can add any mix of the
        // three parts. The stage is shown 1-based: CurrentStage 0 of 3 prints "stage 1/3",
        // followed by the current stage's own description, built recursively.
        MultiStageQuest stages = q as MultiStageQuest;
        MultiPhaseQuest phases = q as MultiPhaseQuest;
        TimedWorldQuest timed = q as TimedWorldQuest;
        return q.Description + " at " + q.End
            + (stages != null ? ", stage " + (stages.CurrentStage + 1) + "/" + stages.Stages.Count + ": " + Describe(stages.Stages[stages.CurrentStage]) : "")
            + (phases != null ? ", " + phases.Phases.Count(p => p.Completed) + "/" + phases.Phases.Count + " done" : "")
            + (timed != null ? ", " + timed.TimeLimit + " turns left" : "");
    }

    static bool TryParse(string s, out float value)
    {
        // The invariant culture makes "1.5" parse the same on every machine locale; "1,5" is
        // rejected instead of being read as 1.5.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
