/*
 * A monster on the world map. Each turn it either wanders or runs an attack countdown. When the
 * attack countdown runs out it damages the target town, then dies. While wandering, it waits a few
 * turns between steps onto a free land tile beside it. After each step it checks its neighbours
 * for an owned town, proxy or outpost; if it finds one, it switches to attack mode. Talking to it
 * opens a dialog. Choosing "Enter" builds a dungeon seeded from its position and level, moves the
 * game into adventure mode, and registers ExitDungeon as the callback for the end of the
 * adventure. m_interacting is shared by the dialog callback, ExitDungeon and Interact. It keeps
 * the world UI disabled from the dialog through the end of any dungeon run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class MonsterWorldObject : WorldObject
{
    /// <summary>
    /// Drives the dungeon level, the count of X marks shown, the risk label, the gold lost and the
    /// alliance penalty.
    /// </summary>
    public int Level;
    /// <summary>
    /// Position of the object that spawned this monster; EndAttack decrements SpawnCount on it if
    /// it is a DungeonWorldObject.
    /// </summary>
    public Point Creator;
    /// <summary>
    /// Position of the town under attack; EndAttack looks the town up again from it.
    /// </summary>
    private Point m_target;

    private WorldMonsterMode m_mode;
    /// <summary>
    /// Turns left before the next move while wandering, or turns left in the attack while
    /// attacking.
    /// </summary>
    private int m_counter;

    private bool m_interacting = false;
    /// <summary>
    /// Party level used for the risk label, or -1 when no party is interacting.
    /// </summary>
    private int m_interactingLevel;
    private Dungeon m_dungeon;

    public MonsterWorldObject() { }
    public MonsterWorldObject(WorldObjectType type, Point pos)
        : base(type, pos)
    {
        // Integer Random.Range excludes its upper bound, so the first move comes after 1 to 4
        // turns.
        m_counter = Random.Range(1, 5);
    }

    public override bool WantInteraction(WorldParty party)
    {
        return true;
    }

    /// <summary>
    /// Rates the monster level against the party level. For example, 5 against 3 gives a difference
    /// of 2, which is "Challenging". A difference of 1 gives "High", 3 or 4 gives "Deadly", and 5
    /// or more gives "Impossible".
    /// </summary>
    public string GetDangerLevel(int level, int partyLevel)
    {
        int dif = level - partyLevel;

        if (dif < 0) { return "Low"; }
        if (dif == 0) { return "Moderate"; }
        if (dif <= 1) { return "High"; }
        if (dif <= 2) { return "Challenging"; }
        if (dif <= 4) { return "Deadly"; }

        return "Impossible";
    }

    public override string Description
    {
        get
        {
            if (m_interacting)
            {
                // Level 2 shows "XXX" because the count is Level + 1. The risk line is left out
                // when m_interactingLevel is -1.
                return Type.Description + "\n\nDanger : " + string.Join(string.Empty, Enumerable.Repeat("X", Level + 1).ToArray()) + (m_interactingLevel == -1 ? string.Empty : "\nRisk   : " + GetDangerLevel(Level, m_interactingLevel));
            }
            else
            {
                return base.Description;
            }
        }
    }

    public override void BeginInteraction(WorldParty party)
    {
        base.BeginInteraction(party);

        m_interactingLevel = -1;
        // Integer division of the summed levels of the active members: levels 3, 3, 4 and 5 sum to
        // 15, which gives 3.
        if (party != null) { m_interactingLevel = party.Party.ActiveMembers.Sum(c => c.Level) / 4; }

        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        WorldObjectUI wui = UIManager.ShowDialog(ui.WorldObjectUI) as WorldObjectUI;
        wui.WorldObject = this;
        // Any result other than "Enter" ends the interaction. "Enter" leaves m_interacting set
        // until ExitDungeon clears it.
        wui.OnChoice = (result) =>
            {
                if ("Enter" == result)
                {
                    EnterDungeon();
                }
                else
                {
                    m_interacting = false;
                }
            };
        // The Leave/Enter choices appear only when a party is interacting, so EnterDungeon can
        // rely on InteractingParty.
        if (InteractingParty != null)
        {
            wui.Options = new string[] { "Leave", "Enter" };
            wui.Icons = new GameUI.IconTypes[] { GameUI.IconTypes.Cancel, GameUI.IconTypes.Ok };
        }
        m_interacting = true;
    }

    private void BuildDungeon(int level)
    {
        Dungeon dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
        // The same tile and level always give the same seed. The sum is a long, and under the
        // default unchecked context the cast keeps only its low 32 bits.
        dungeon.Seed = (int)(Position.X * 5463458053 + Position.Y * 5915587277 + level);
        dungeon.Level = level;
        dungeon.Style = (Type as WorldMonsterType).DungeonStyle;
        dungeon.WorldPosition = new Point(-1, -1);
        m_dungeon = dungeon;
        m_dungeon.BuildDungeon(1);
    }

    private void EnterDungeon()
    {
        BuildDungeon(Level);
        // Binds the interacting party to the first dungeon player, through both the HUD and the
        // party component.
        m_dungeon.Players[0].gameObject.AddComponent("PartyComponent");
        m_dungeon.Players[0].GetComponent<PlayerHud>().Party = InteractingParty.Party;
        m_dungeon.Players[0].GetComponent<PlayerHud>().enabled = true;
        m_dungeon.Players[0].GetComponent<PartyComponent>().Party = InteractingParty.Party;

        MissionManager missionManager = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
        missionManager.CurrentMission = MissionType.ClearMini;

        TurnManager turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
        turnManager.AdventureType = AdventureType.SoloDungeonWorld;
        // Registers ExitDungeon to run when the adventure ends.
        turnManager.OnEndAdventure = ExitDungeon;

        Game.SetMode(GameMode.Adventure);
    }

    /// <summary>
    /// On a completed run the monster is removed from the world. Otherwise, a party with no living
    /// members is destroyed. In every case the dungeon is torn down and the world UI is handed
    /// back.
    /// </summary>
    private void ExitDungeon(AdventureResult result)
    {
        if (result == AdventureResult.Completed)
        {
            Alive = false;
            Game.World.RemoveObject(this);
        }
        else if (InteractingParty.Party.NumLivingMembers == 0)
        {
            Game.World.DestroyParty(InteractingParty);
            MessageLog.AddMessage("Party defeated!", Color.red);
        }

		m_dungeon.DestroyDungeon();
        m_dungeon = null;
        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        m_interacting = false;
        ui.enabled = true;
    }

    public override bool Interact()
    {
        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        // The world UI stays disabled, and Interact returns false, while the dialog or dungeon is
        // active.
        ui.enabled = !m_interacting;

        return !m_interacting;
    }

    public override void NextTurn()
    {
        base.NextTurn();

        // The wander block runs first. If AttackCheck starts an attack, the attack block also runs
        // in the same turn.
        if (m_mode == WorldMonsterMode.Wander)
        {
            // The icon index is the numeric value of the mode.
            Icon = (int)WorldMonsterMode.Wander;

            m_counter--;
            if (m_counter < 0)
            {
                Move();
                // The next move comes after 1 to 4 more turns, because the counter must drop below
                // zero.
                m_counter = Random.Range(0, 4);

                AttackCheck();
            }
        }

        if (m_mode == WorldMonsterMode.Attack)
        {
            Icon = (int)WorldMonsterMode.Attack;
            m_counter--;
            // With no guard towers, BeginAttack sets the counter to 6 and the same turn lowers it
            // to 5. The warning then comes three turns later, at 2, and the breach comes six turns
            // later, at -1.
            if (m_counter == 2)
            {
                Game.World.Events.Add(new NotificationWorldEvent(Position, WorldEventType.Alert, "Defenses are weakening!"));
            }
            if(m_counter < 0)
            {
                Game.World.Events.Add(new NotificationWorldEvent(Position, WorldEventType.Alert, "Your defenses have been breached!"));
                EndAttack();
            }
        }
    }

    private void Move()
    {
        List<Point> neighbours = Game.World.Terrain.Neighbours(Position);

        // Water tiles are never entered.
        neighbours.RemoveAll(np => Game.World.Terrain[np] == (byte)TerrainType.Water);

        if (neighbours.Count() > 0)
        {
            Point newPos = neighbours.FromArray();
            WorldObject wo = Game.World.FindObject(newPos);
            // If the chosen neighbour is occupied, the monster stays put for this turn. On a move,
            // both object-layer cells are updated.
            if (wo == null)
            {
                Game.World.ObjectLayer[Position.X, Position.Y] = null;
                Position = newPos;
                Game.World.ObjectLayer[Position.X, Position.Y] = this;
            }
        }
    }

    /// <summary>
    /// Every neighbour is checked. When several owned targets are adjacent, the last one wins,
    /// because each BeginAttack call resets the target and the counter and posts its own alert.
    /// </summary>
    private void AttackCheck()
    {
        List<Point> neighbours = Game.World.Terrain.Neighbours(Position);
        foreach (Point np in neighbours)
        {
            WorldObject wo = Game.World.FindObject(np);
            if (wo == null) { continue; }

            if (wo.Type.BaseType == WorldObjectBaseType.Town ||
                wo.Type.BaseType == WorldObjectBaseType.TownProxy ||
                wo.Type.BaseType == WorldObjectBaseType.Outpost)
            {
                if (wo.Type.BaseType == WorldObjectBaseType.TownProxy)
                {
                    TownProxy proxy = wo as TownProxy;
                    // A proxy redirects the attack to the town behind it, so the town's position
                    // becomes the target.
                    if (proxy.Town.Owned) { BeginAttack(proxy.Town); }
                }
                else
                {
                    Town town = wo as Town;
                    if (town.Owned) { BeginAttack(wo); }
                }
            }
        }
    }

    private void BeginAttack(WorldObject wo)
    {
        m_mode = WorldMonsterMode.Attack;
        m_target = wo.Position;
        m_counter = 6;
        Town town = wo as Town;
        // Each guard tower adds 4 turns: two towers give 6 + 8 = 14.
        int towerCount = town.Buildings.Sum(b => (b is BuildingGuardTower) ? 1 : 0);
        m_counter += towerCount * 4;
        Game.World.Events.Add(new NotificationWorldEvent(Position, WorldEventType.Alert, "You are under attack!"));
    }

    /// <summary>
    /// Resolves the attack on the town at m_target, then marks the monster dead.
    /// </summary>
    private void EndAttack()
    {
		WorldObject wo = Game.World.FindObject(m_target);
		Town town = wo as Town;

        if(town is CapturableTown)
        {
            // Level 3 gives -16 alliance.
            int deltaAlliance = (-Level * 2) - 10;
            (town as CapturableTown).AdjustAlliance(deltaAlliance);
        }

        bool buildingAttacked = false;
        // The town has a one-in-two chance of losing a building. The building at index 0 and empty
        // slots are never hit. A building above level 0 loses one level; a building at level 0 is
        // destroyed.
        if (Random.value < .5f)
        {
            Building building = town.Buildings.FromArray();
            if (building != null)
            {
                if (town.Buildings.IndexOf(building) > 0)
                {
                    if (!(building is BuildingEmpty))
                    {
                        buildingAttacked = true;
                        if (building.Level > 0)
                        {
							building.Level--;
                            MessageLog.AddMessage(building.Type.Name + " was damaged", Color.red);
                        }
                        else
                        {
                            MessageLog.AddMessage(building.Type.Name + " was destroyed", Color.red);
                            town.DestroyBuilding(building);
                        }
                    }
                }
            }
        }

        if (!buildingAttacked)
        {
            // Used whenever no building was hit: level 2 costs 2500 gold.
            int amount = Level * 500 + 1500;
            Game.World.Resources.Gold -= amount;
            MessageLog.AddMessage("Monsters have destroyed " + amount + " gold", Color.red);
        }

        DungeonWorldObject dwo = Game.World.FindObject(Creator) as DungeonWorldObject;
        if (dwo != null) { dwo.SpawnCount--; }
        Alive = false;
    }

    /// <summary>
    /// Fields are read in the same order that WriteXml writes them.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Level = reader.Read<int>();
        Creator = reader.Read<Point>();
        m_mode = reader.Read<WorldMonsterMode>();
        m_counter = reader.Read<int>();
        m_target = reader.Read<Point>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<int>(Level);
        writer.Write<Point>(Creator);
        writer.Write<WorldMonsterMode>(m_mode);
        writer.Write<int>(m_counter);
        writer.Write<Point>(m_target);
    }
}
