/*
 * Runs the dungeon adventure loop. Each frame, Update dispatches on the mode. In Adventure mode it
 * advances a turn state machine: wait for input or a timeout, broadcast turn messages, wait for
 * block movement to finish, then at End check for a wiped party, an encounter between facing
 * creatures, and item interactions. A battle hands control to BattleManager until BattleOver
 * returns to Adventure mode. An interaction runs an InteractiveObject every frame until it
 * declines. Grid enter and exit events are forwarded to interactive items on the affected cell,
 * and rewards and adventure endings update the shared Game world.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

[RequireComponent(typeof(BattleManager))]
public class TurnManager : MonoBehaviour
{
	public bool IsPlayer(GameObject obj)
	{
		return obj.CompareTag ("Player");
	}

	/// <summary>
	/// Top-level mode checked by Update. InteractUI does nothing per frame, and EndAdventure is
	/// handled on the next unpaused frame.
	/// </summary>
	public enum TurnModes
	{
		Adventure,
		Battle,
		Interact,
		InteractUI,
		EndAdventure,
	}
	/// <summary>
	/// Turn cycle: WaitForUser, UpdatePlayer, WaitForCompletion, Begin, Update, WaitForCompletion,
	/// End, then WaitForUser again. WaitForCompletion resumes at m_nextPhase.
	/// </summary>
	enum TurnPhases
	{
		WaitForUser,
		UpdatePlayer,
		Begin,
		Update,
		WaitForCompletion,
		End
	}

	/// <summary>
	/// Null while the component is disabled. Awake and BattleOver disable it, and only the
	/// End-phase encounter enables it, so outside a battle this is null.
	/// </summary>
	public BattleManager BattleManager
	{
		get
		{
			return m_battleManager.enabled ? m_battleManager : null;
		}
	}

	public TurnModes Mode
	{
		get
		{
			return m_mode;
		}
		set
		{
			m_mode = value;
		}
	}
	/// <summary>
	/// While true, Update returns at once and neither mode nor phase advances.
	/// </summary>
	public bool Paused { get; set; }

	/// <summary>
	/// Seconds WaitForUser waits before acting as if the user acted. Zero turns the timeout off.
	/// </summary>
	public float TimeLimit;
	public bool EnableLogging;

	/// <summary>
	/// Invoked by EndAdventure and then cleared, so a handler fires for one adventure only.
	/// </summary>
	public Action<AdventureResult> OnEndAdventure;

	public UIDialog Dialog;
	public LevelUpDialogUI LevelUpDialog;

	/// <summary>
	/// Accumulates deltaTime during WaitForUser. It is reset at the end of each turn and in
	/// OnEnable.
	/// </summary>
	private float m_timer;
	private int m_turn;
	/// <summary>
	/// Set only by UserActed during WaitForUser, and consumed when that phase advances.
	/// </summary>
	private bool m_userActed;
	private BlockGridManager m_grid;
	/// <summary>
	/// Awake overwrites any Inspector value with Dungeon.
	/// </summary>
	public AdventureType AdventureType;
	private BattleManager m_battleManager;
	private TurnModes m_mode;

	void Awake()
	{
		m_timer = 0;
		m_turn = 0;
		m_userActed = false;
		m_grid = GameObject.Find ("Dungeon").GetComponent<BlockGridManager>();
		if (null == m_grid)
		{
			Debug.LogError ("No grid manager found");
		}
		// Each grid event goes first to the generic object handler and then, when the mover has
		// the Player tag, to the player handler.
		m_grid.OnExit += (GridTransform obj, Point pos) => {
			OnObjectExited (obj.gameObject, pos);
			if(IsPlayer(obj.gameObject))
			{
				OnPlayerExited(obj.gameObject, pos);
			}
		};
		m_grid.OnEnter += (GridTransform obj, Point pos) => {
			OnObjectEnter (obj.gameObject, pos);
			if(IsPlayer(obj.gameObject))
			{
				OnPlayerEnter(obj.gameObject, pos);
			}
		};
		m_grid.OnEntered += (GridTransform obj, Point pos) => {
			OnObjectEntered (obj.gameObject, pos);
			if(IsPlayer(obj.gameObject))
			{
				OnPlayerEntered(obj.gameObject, pos);
			}
		};


		m_battleManager = GetComponent<BattleManager>();
		if (null == m_battleManager)
		{
			Debug.LogError ("No battle manager found");
		}
		// Kept disabled until an encounter starts a battle.
		m_battleManager.enabled = false;

		m_timer = 0;
		// Starting at Begin lets the first turn broadcast BeginTurn and UpdateTurn without waiting
		// for input.
		m_phase = TurnPhases.Begin;
		m_mode = TurnModes.Adventure;
		AdventureType = AdventureType.Dungeon;
	}

	/// <summary>
	/// Re-enabling restarts at Adventure mode and the Begin phase with a zero timer. The turn
	/// counter is kept.
	/// </summary>
	void OnEnable()
	{
		m_timer = 0;
		m_mode = TurnModes.Adventure;
		m_phase = TurnPhases.Begin;
	}

	void Update()
	{
		if(Paused)
		{
			return;
		}
		switch (m_mode)
		{
		case TurnModes.Adventure:
			UpdateTurnPhase ();
			return;
		case TurnModes.Interact:
			UpdateInteractiveItem ();
			return;
		case TurnModes.InteractUI:
			return;
		// Set by EndAdventure. The mode goes back to Adventure, and the game switches to Town for
		// SoloDungeonTown adventures or to World otherwise.
		case TurnModes.EndAdventure:
			m_mode = TurnModes.Adventure;
			if(AdventureType == AdventureType.SoloDungeonTown)
			{
				Game.SetMode(GameMode.Town);
			}
			else
			{
				Game.SetMode(GameMode.World);
			}
			return;
		}
	}

	private TurnPhases m_phase;
	private TurnPhases m_nextPhase;

	void UpdateTurnPhase()
	{
		switch (m_phase)
		{
		case TurnPhases.WaitForUser:
			// A local copy, so a timeout can end the wait without touching the field that
			// UserActed sets.
			bool userActed = m_userActed;
			if(TimeLimit != 0)
			{
				m_timer += Time.deltaTime;
				if (m_timer >= TimeLimit)
				{
					userActed = true;
					if(EnableLogging)
					{
						Debug.Log ("Turn Timeout");
					}
				}
			}
			if (userActed)
			{
				// The turn counter only rises here, once per user action or timeout.
				m_userActed = false;
				m_turn++;
				m_phase = TurnPhases.UpdatePlayer;
				if(EnableLogging)
				{
					Debug.Log ("Turn "+m_turn+": "+m_phase);
				}
			}
			break;
		case TurnPhases.UpdatePlayer:
			// Listeners' moves from this broadcast are awaited in WaitForCompletion before Begin
			// runs.
			Game.BroadcastMessage("UpdatePlayerTurn");
			m_phase = TurnPhases.WaitForCompletion;
			m_nextPhase = TurnPhases.Begin;
			if(EnableLogging)
			{
				Debug.Log ("Turn "+m_turn+": "+m_phase);
			}
			break;
		case TurnPhases.Begin:
			Game.BroadcastMessage("BeginTurn");
			m_phase = TurnPhases.Update;
			if(EnableLogging)
			{
				Debug.Log ("Turn "+m_turn+": "+m_phase);
			}
			break;
		case TurnPhases.Update:
			Game.BroadcastMessage("UpdateTurn");
			m_phase = TurnPhases.WaitForCompletion;
			m_nextPhase = TurnPhases.End;
			if(EnableLogging)
			{
				Debug.Log ("Turn "+m_turn+": "+m_phase);
			}
			break;
		case TurnPhases.WaitForCompletion:
			// Scans every GameObject each frame and stays in this phase while any
			// BlockMoveController reports it is moving. Only a frame with nothing moving advances
			// to m_nextPhase.
			UnityEngine.Object[] objs = FindSceneObjectsOfType(typeof(GameObject));
			foreach(GameObject go in objs)
			{
				BlockMoveController bmc = go.GetComponent<BlockMoveController>();
				if(null != bmc && bmc.IsMoving())
				{
					return;
				}
			}
			m_phase = m_nextPhase;
			if(EnableLogging)
			{
				Debug.Log ("Turn "+m_turn+": "+m_phase);
			}

			break;
		case TurnPhases.End:

			// A party with no living members counts as wiped. Any single wiped party ends the
			// whole adventure, even if other parties survive.
			bool partyWiped = false;
			foreach(Transform player in Dungeon.Instance.Players)
			{
				Party p = player.GetComponent<PartyComponent>().Party;
				if(p.NumLivingMembers == 0)
				{
					partyWiped = true;
				}
			}
			//until we figure out a way to deal with adventure death artwork, just end it now if the party is wiped
			if(partyWiped)
			{
				EndAdventure(AdventureResult.PartyDestroyed);
				return;
			}

			// Each creature looks one cell ahead along its forward vector rounded to the grid. For
			// example, a creature at (3, 5) facing +x checks cell (4, 5).
			List<GameObject> monsters = m_grid.AllObjectInLayer (1 << (int)GameManager.Layers.Creature);
			foreach (GameObject monster in monsters)
			{
			
				int x = (int)monster.transform.position.x + Mathf.RoundToInt(monster.transform.forward.x);
				int z = (int)monster.transform.position.z + Mathf.RoundToInt(monster.transform.forward.z);
				Point forward = new Point (x, z);
				List<GameObject> objects = m_grid.FindObjects (forward, GameManager.Layers.Creature);
				if(objects.Count > 0)
				{
					GameObject player = null;
					GameObject enemy = null;
					// Works out which member of the facing pair is the player. If neither is,
					// player stays null and no battle starts.
					if(IsPlayer(objects[0]))
					{
						player = objects[0];
						enemy = monster;
					}
					else if(IsPlayer(monster))
					{
						player = monster;
						enemy = objects[0];
					}
					if(player != null)
					{
						PlayerController pc = player.GetComponent<PlayerController>();
						// A party with a disabled controller cannot be drawn into a battle.
						if(!pc.enabled)
						{
							continue;
						}
						//check that we don't have a wall
						Ray ray = new Ray(monster.transform.position+new Vector3(0, 0.5f, 0), monster.transform.forward);
						RaycastHit info;
						if(Physics.Raycast(ray, out info, 1.0f))
						{
							Debug.Log(string.Format("{0}: Battle blocked by {1}", monster, info.collider.gameObject));
							continue;
						}
						else
						{
							// Only an enemy carrying MonsterWander starts a battle. Otherwise the
							// loop moves on.
							if(enemy.GetComponent<MonsterWander>() != null)
							{
								if(EnableLogging)
								{
									Debug.Log(string.Format("Battle: {0} vs {1}", objects[0], monster));
								}
	
								//if its a roaming group, we need to determine if the roaming group should split or be aggressive
								MonsterWander wander = enemy.GetComponent<MonsterWander>();
								if(wander.GroupType == (int)MonsterWander.RoamingGroupType.Roaming)
								{
									// When more than one party is active, the attacked party is
									// disabled and left out rather than fighting, and focus moves
									// on if it was the active party.
									int numActive = Dungeon.Instance.Players.Sum(p => p.GetComponent<PlayerController>().enabled ? 1 : 0);
									//if we have more than one active party in a roam scenario, just split off this player
									if(numActive > 1)
									{
										pc.enabled = false;
										if(Dungeon.Instance.GetActivePlayer() == player.transform)
										{
											//must switch active player
											FocusNextPlayer(player.transform);
										}
										continue;
									}
								}
								
								m_battleManager.enabled = true;
								// The third argument is always the non-player side. The fourth is
								// always the creature whose forward cell was checked, because both
								// branches of that conditional give monster.
								m_battleManager.BeginBattle(this, player, monster == player ? objects[0] : monster, monster == player ? player : monster);
								m_mode = TurnModes.Battle;

								// When a roaming group does fight, every party disabled by an
								// earlier split is re-enabled and joins this battle.
								if(wander.GroupType == (int)MonsterWander.RoamingGroupType.Roaming)
								{
									foreach(Transform t in Dungeon.Instance.Players)
									{
										PlayerController controller = t.GetComponent<PlayerController>();
										if(!controller.enabled)
										{
											controller.enabled = true;
											m_battleManager.AddPlayerToBattle(t.gameObject, true);
										}
									}
								}

								SetFocusPlayer(player.transform);
								
								return;
							}
						}
					}
				}
			}

			// Items in each party's own cell are offered that party. The first whose Interact
			// returns true switches to Interact mode. As with a battle, m_phase stays at End, so
			// the End checks run again once Adventure mode resumes.
			foreach(Transform player in Dungeon.Instance.Players)
			{
				List<GameObject> objects = m_grid.FindObjects (player.GetComponent<GridTransform>().Position, GameManager.Layers.Item);
				if(objects.Count > 0)
				{
					foreach (GameObject obj in objects)
					{
						InteractiveObject io = obj.GetComponent<InteractiveObject>();
						if(null != io && io.Interact (player.gameObject))
						{
							SetFocusPlayer(player);
							if(EnableLogging)
							{
								Debug.Log(string.Format("Interaction: {0} with {1}", io, player.gameObject));
							}
							m_mode = TurnModes.Interact;
							m_interactiveItem = io;
							m_interactiveItem.enabled = true;
							return;
						}
					}
				}
			}
			// Reached only with no wipe, battle or interaction. It resets the timeout and waits
			// for the next action.
			Game.BroadcastMessage("EndTurn");
			m_timer = 0;
			m_phase = TurnPhases.WaitForUser;
			if(EnableLogging)
			{
				Debug.Log ("Turn "+m_turn+": "+m_phase);
			}
			break;
		}
	}

	private InteractiveObject m_interactiveItem = null;
	/// <summary>
	/// Starts an interaction for the active party outside the End phase, but only if the item
	/// accepts on this first Interact call.
	/// </summary>
	public void ForceInteraction(InteractiveObject io)
	{
		GameObject player = Dungeon.Instance.GetActivePlayer().gameObject;
		if(io.Interact (player))
		{
			if(EnableLogging)
			{
				Debug.Log(string.Format("Interaction: {0} with {1}", io, player));
			}
			m_mode = TurnModes.Interact;
			m_interactiveItem = io;
			m_interactiveItem.enabled = true;
		}
	}

	/// <summary>
	/// Calls Interact on the current item every frame. A false return, or no item, disables the
	/// item and returns to Adventure mode. The UserActed call only counts if the phase is
	/// WaitForUser.
	/// </summary>
	void UpdateInteractiveItem()
	{
		GameObject player = Dungeon.Instance.GetActivePlayer().gameObject;
		if(null == m_interactiveItem || !m_interactiveItem.Interact (player))
		{
			if(m_interactiveItem != null)
			{
				m_interactiveItem.enabled = false;
			}
			m_interactiveItem = null;
			m_mode = TurnModes.Adventure;
			UserActed();
		}
	}

	/// <summary>
	/// Ends and clears every buff on the active members of all parties, and collects each party's
	/// WorldParty entry. For Dungeon adventures it also notifies each DungeonWorldObject. Update
	/// acts on the mode change in the next frame.
	/// </summary>
	public void EndAdventure(AdventureResult result)
	{
		GoogleAnalytics.LogEvent ("endAdventure", result.ToString ());
		m_mode = TurnModes.EndAdventure;
		List<WorldParty> participants = new List<WorldParty>();
		foreach(Transform player in Dungeon.Instance.Players)
		{
			Party party = player.GetComponent<PartyComponent>().Party;
			participants.Add(Game.World.Parties.Find(wp => wp.Party == party));
			foreach(Character member in party.ActiveMembers)
			{
				foreach(var buff in member.Buffs)
				{
					buff.OnEnd(buff, member);
				}
				member.Buffs.Clear();
			}
		}

		if(AdventureType == AdventureType.Dungeon)
		{
			if(result == AdventureResult.PartyDestroyed)
			{
				Dungeon.Instance.CreateTombstone();
			}
			//remove the dungeon world objects (this code must match self in WorldDungeonController::AdventureEnded)
			for (int i = 0; i < Game.World.Objects.Count; ++i)
			{
				WorldObject obj = Game.World.Objects[i];
				if(obj is DungeonWorldObject)
				{
					DungeonWorldObject dungeonObj = obj as DungeonWorldObject;
					dungeonObj.AdventureEnded(participants, result);
					
					if(dungeonObj.DestroyOnExit && dungeonObj.Cleared && !Game.World.Objects.Contains(obj))
					{
						--i;
					}
				}
			}
		}

		if(null != OnEndAdventure)
		{
			OnEndAdventure(result);
			OnEndAdventure = null;
		}
	}

	/// <summary>
	/// Adds resources and items to the shared game state. XP is split in each party whose HUD is
	/// enabled, or in every party when all is true. Fame grows by xp/4 in integer division, so 10
	/// XP gives 2.
	/// </summary>
	public void GiveReward(TownResources resources, List<Item> items, int xp, bool all)
	{
		if(resources != null)
		{
			Game.World.Resources += resources;
		}
		if(null != items)
		{
			Game.Inventory.AddRange(items);
		}

		foreach(Transform player in Dungeon.Instance.Players)
		{
			Party party = null;
			PlayerHud hud = player.GetComponent<PlayerHud>();
			if(hud.enabled || all)
			{
				party = hud.Party;
			}
			if(party != null && party.NumLivingMembers > 0)
			{
				//XP is awarded by splitting among the surviving party members.  If there is a remainder, the living party members will round up it seems
				int xpPer = (xp + party.NumLivingMembers - 1) / party.NumLivingMembers;
				foreach(Character c in party.LivingMembers.Reverse())
				{
					// Multiplying before dividing keeps precision: 34 with an XpModifier of 110
					// gives 3740/100 = 37.
					c.XP += xpPer * c.Class.XpModifier / 100;
					// Each character that reaches NextLevelXP opens its own level-up dialog.
					if(c.XP >= c.NextLevelXP)
					{
						LevelUpDialogUI dlg = UIManager.ShowDialog(LevelUpDialog) as LevelUpDialogUI;
						dlg.Character = c;
					}
				}
			}
		}

		Game.AddFame(xp / 4);
	}



	/// <summary>
	/// Logs the message and the treasure lines, then grants the reward at once. Only this overload
	/// leaves out parties whose HUD is disabled.
	/// </summary>
	public void ShowRewardSimple(string msg, TownResources resources, List<Item> items, int xp)
	{
		ShowRewardSimple (msg, resources, items, xp, false);
	}

	public void ShowRewardSimpleAll(string msg, TownResources resources, List<Item> items, int xp)
	{
		ShowRewardSimple (msg, resources, items, xp, true);
	}

	private void ShowRewardSimple(string msg, TownResources resources, List<Item> items, int xp, bool all)
	{
		MessageLog.AddMessage(msg);
		string[] lines = GameUIEx.GetTreasureDescription (resources, items, xp).Split ('\n');
		foreach (string s in lines)
		{
			MessageLog.AddMessage(s);
		}
		GiveReward (resources, items, xp, all);
	}

	public void ShowReward(string title, TownResources resources, List<Item> items, int xp)
	{
		ShowReward (title, string.Empty, string.Empty, resources, items, xp, null);
	}

	public void ShowReward(string title, string prefix, string suffix, TownResources resources, List<Item> items, int xp)
	{
		ShowReward (title, prefix, suffix, resources, items, xp, null);
	}

	/// <summary>
	/// The reward is granted only when the dialog's OnChoice fires, not when this method returns,
	/// and onDone runs after it. A non-empty prefix gets its own line, and the suffix follows after
	/// one more newline.
	/// </summary>
	public void ShowReward(string title, string prefix, string suffix, TownResources resources, List<Item> items, int xp, Action onDone)
	{
		AdventureDialogUI dlg = UIManager.ShowDialog (Dialog) as AdventureDialogUI;
		dlg.Title = title;
		dlg.Text = prefix;
		//if there is a prefix, break to a new line for the standard player text
		if(prefix != string.Empty)
		{
			dlg.Text += "\n";
		}
		dlg.Text = dlg.Text + GameUIEx.GetTreasureDescription(resources, items, xp) + "\n" + suffix;
		
		dlg.OnChoice = (string result) => {
			//when the user closes the dialog, coming back here, give them thier reward
			GiveReward(resources, items, xp, false);
			if(onDone != null)
			{
				onDone();
			}
		};	
	}



	/// <summary>
	/// Ends and removes combat-only buffs on the player parties, returns to Adventure mode,
	/// disables the battle manager and destroys the enemies. It then shows a victory reward or ends
	/// the adventure as destroyed.
	/// </summary>
	public void BattleOver(bool playerWins)
	{
		foreach(GameObject go in m_battleManager.PlayerObjects)
		{
			Party p = go.GetComponent<PartyComponent>().Party;
			foreach(Character member in p.ActiveMembers)
			{
				foreach(var buff in member.Buffs)
				{
					if(buff.CombatOnly)
					{
						buff.OnEnd(buff, member);
					}
				}
				member.Buffs.RemoveAll(b => b.CombatOnly);
			}
		}

		m_mode = TurnModes.Adventure;
		m_battleManager.enabled = false;
		foreach(GameObject go in m_battleManager.EnemyObjects)
		{
			Destroy(go);
		}
		if(playerWins)
		{
			int enemyXp = 0;
			int enemyGold = 0;
			List<Item> enemyItems = new List<Item>();
			// Unity defers Destroy to the end of the frame, so the destroyed enemies' parties can
			// still be read here.
			foreach(GameObject go in m_battleManager.EnemyObjects)
			{
				Party p = go.GetComponent<PartyComponent>().Party;
				foreach(var member in p.ActiveMembers)
				{
					Monster monster = member as Monster;
					enemyXp += monster.MonsterClass.GetXpValue(monster.Level);
					int possibleGold = monster.MonsterClass.GetGoldValue(monster.Level);
					// Integer Random.Range excludes its maximum, so a gold value of 20 gives
					// Range(15, 25), which is 15 to 24.
					enemyGold += UnityEngine.Random.Range(Mathf.CeilToInt(possibleGold * 0.75f), Mathf.CeilToInt(possibleGold * 1.25f));
					float dropRate = monster.MonsterClass.GetItemDropRate(monster.Level);;
					if(UnityEngine.Random.value < dropRate)
					{
						//drop a lower level item
						//slight chance to drop higher level item
						int minLevel = monster.MonsterClass.Level-1;
						int maxLevel = monster.MonsterClass.Level;
						if(UnityEngine.Random.value < 0.1f)
						{
							maxLevel += 1;
						}
						Item item = ItemGenerator.GenerateRandomItem(minLevel, maxLevel);
						enemyItems.Add(item);
					}
					// Each droppable item is rolled on its own, so one monster can drop several.
					foreach(var droppableItem in monster.MonsterClass.DroppableItems)
					{
						if(UnityEngine.Random.value < droppableItem.DropRate)
						{
							Item item = ItemGenerator.Instantiate<Item>(droppableItem.Item);
							enemyItems.Add(item);
						}
					}
				}
			}
			TownResources resources = new TownResources{ Gold = enemyGold };
			ShowReward("Victory!",
			           resources,
			           enemyItems,
			           enemyXp);

		}
		else
		{
			EndAdventure(AdventureResult.PartyDestroyed);
		}
	}


	/// <summary>
	/// Input only counts during WaitForUser. Calls in any other phase are dropped, not queued.
	/// </summary>
	public void UserActed()
	{
		if(m_phase == TurnPhases.WaitForUser)
		{
			m_userActed = true;
		}

	}

	/// <summary>
	/// Each of these six handlers forwards one grid event to every InteractiveObject in the Item
	/// layer at the given cell.
	/// </summary>
	void OnPlayerEnter(GameObject obj, Point pos)
	{
		List<GameObject> objects = m_grid.FindObjects (pos, GameManager.Layers.Item);
		foreach (GameObject go in objects) 
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if(null != io)
			{
				io.OnPlayerEnter(obj);
			}
		}
	}
	void OnPlayerEntered(GameObject obj, Point pos)
	{
		List<GameObject> objects = m_grid.FindObjects (pos, GameManager.Layers.Item);
		foreach (GameObject go in objects) 
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if(null != io)
			{
				io.OnPlayerEntered(obj);
			}
		}
	}
	void OnPlayerExited(GameObject obj, Point pos)
	{
		List<GameObject> objects = m_grid.FindObjects (pos, GameManager.Layers.Item);
		foreach (GameObject go in objects) 
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if(null != io)
			{
				io.OnPlayerExited(obj);
			}
		}
	}

	void OnObjectEnter(GameObject obj, Point pos)
	{
		List<GameObject> objects = m_grid.FindObjects (pos, GameManager.Layers.Item);
		foreach (GameObject go in objects) 
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if(null != io)
			{
				io.OnObjectEnter(obj);
			}
		}
	}
	void OnObjectEntered(GameObject obj, Point pos)
	{
		List<GameObject> objects = m_grid.FindObjects (pos, GameManager.Layers.Item);
		foreach (GameObject go in objects) 
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if(null != io)
			{
				io.OnObjectEntered(obj);
			}
		}
	}
	void OnObjectExited(GameObject obj, Point pos)
	{
		List<GameObject> objects = m_grid.FindObjects (pos, GameManager.Layers.Item);
		foreach (GameObject go in objects) 
		{
			InteractiveObject io = go.GetComponent<InteractiveObject>();
			if(null != io)
			{
				io.OnObjectExited(obj);
			}
		}
	}

	// Hands the controls to the next party after this one whose controller is on.
	public void FocusNextPlayer(Transform player)
	{
		int index = Dungeon.Instance.Players.IndexOf(player);
		do
		{
			// Wraps to the start of the list; with 3 parties, index 2 moves to 0. If the given
			// party is not in the list, IndexOf gives -1 and the search starts at 0. At least one
			// party must have an enabled controller.
			index = (index + 1) % Dungeon.Instance.Players.Count;
		}
		while(!Dungeon.Instance.Players[index].GetComponent<PlayerController>().enabled);
		SetFocusPlayer(Dungeon.Instance.Players[index].transform);
	}

	/// <summary>
	/// Only the focused party's HUD is enabled and the main camera moves to it. The map stays open
	/// across the switch if it was open on the last enabled HUD in list order.
	/// </summary>
	public void SetFocusPlayer(Transform focusPlayer)
	{
		bool mapEnabled = false;
		foreach(Transform player in Dungeon.Instance.Players)
		{
			PlayerHud hud = player.GetComponent<PlayerHud>();
			if(hud.enabled)
			{
				mapEnabled = hud.GetComponent<MapUI>().enabled;
			}
		}

		foreach(Transform player in Dungeon.Instance.Players)
		{
			PlayerHud hud = player.GetComponent<PlayerHud>();
			if(focusPlayer == player)
			{
				hud.enabled = true;
				GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
				camera.GetComponent<CameraTransitionManager>().TransitionTo(player);
				if(mapEnabled)
				{
					hud.GetComponent<MapUI>().enabled = mapEnabled;
					hud.GetComponent<MapUI>().PlayerTransform = player.GetComponent<GridTransform>();
				}
			}
			else
			{
				hud.enabled = false;
				hud.GetComponent<MapUI>().enabled = false;
			}
		}
	}
}
