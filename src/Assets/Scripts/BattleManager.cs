using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The battle manager is the source of all battle logic.
/// </summary>
public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Used for selecting an item in battle
    /// </summary>
    public BattleItemUI BattleItemMenu;

    /// <summary>
    /// Used for selecting skills in battle.
    /// </summary>
    public BattleSkillUI BattleSkillMenu;

    /// <summary>
    /// Setting this to true will enable debugging messages for the battle.
    /// </summary>
    public bool EnableLogging;

    /// <summary>
    /// Setting this to true will enable the developer option for displaying
    /// the next set of commands.
    /// </summary>
    public bool ShowQueue;

    /// <summary>
    /// The weapon used when the creature has no weapon equiped.
    /// </summary>
    public Weapon DefaultWeapon;

    // Holds the underlying turn management system.
    private TurnManager m_turnManager;

    /// <summary>
    /// Objects participating in the battle.
    /// </summary>
    public List<GameObject> PlayerObjects;

    /// <summary>
    /// Objects participating in the battle.
    /// </summary>
    public List<GameObject> EnemyObjects;

    private List<Creature> Monsters;
    private List<Creature> Players;

    /// <summary>
    /// Gets a reference to the current battle manager.
    /// </summary>
    public static BattleManager Instance;

    /// <summary>
    /// The current tutorial stage.
    /// </summary>
    public int Stage;

    // The state machine of the battle manager
    private enum BattlePhases
    {
        WaitToStart,
        NextEvent,
        ChooseAction,
        WaitForUserAction,
        ChooseItem,
        WaitForUserItem,
        ChooseTarget,
        WaitForUserTarget,
        EnqueueAction,
        ExecuteEvent,
        WaitForCompletion,
        WaitForTimer,
        EndAction,
        EndTurn
    }

    // The current battle phase.
    private BattlePhases m_phase;

    // The time of the current battle
    private int m_battleTime;

    // The future event queue for the battle
    private PriorityQueue<BattleEvent> m_eventQueue;

    // The event in process
    private BattleEvent m_currentEvent;

    // The collection of actions currently executing.  Changes queued here would typically
    // queue up other events to occur.
    private List<GameObject> m_actions;

    // Indicates the user has selected an action from their available list.
    private bool m_userActionSelected = false;

    // Indicate the user has selected a target from the available list.
    private bool m_userTargetSelected = false;

    // Timer for custom waits in battle.
    private float m_waitTimer;

    // The selection choice modes
    private enum ActionSelectMode
    {
        None,
        Skills,
        Items
    }

    // The current mode, changed by the user via opening the inventory or skills
    // menu.
    private ActionSelectMode m_curSelectionMode;

    // The active menu object containing a skill or inventory list for targeting.
    private GameObject m_activeMenu;

    /// <summary>
    /// Gets or sets the current battle mode
    /// </summary>
    private ActionSelectMode SelectionMode
    {
        get
        {
            return m_curSelectionMode;
        }

        set
        {
            // Every assignment destroys the open menu, even when the mode is unchanged.
            if (null != m_activeMenu)
            {
                Destroy(m_activeMenu);
                m_activeMenu = null;
            }
            m_curSelectionMode = value;
        }
    }

    // the current skill selected by the user for use, this is tracked while the
    // user is selecting targets for the skill.
    private Skill m_selectedSkill;

    // The selected targets, may contain one from a single select or multiple
    // from a group or all select.
    private List<Creature> m_selectedTargets;

    /// <summary>
    /// Gets or sets whether the battle messages should be displayed over-top of the battle profiles
    /// </summary>
    public bool DisplayStats = true;

    /// <summary>
    /// Defense exponent used in attack calculations.
    /// </summary>
    public float AttackDefenseExp = 25f;

    /// <summary>
    /// Damage exponent used in attack calculations.
    /// </summary>
    public float AttackDamageExp = 0.5f;

    /// <summary>
    /// Damage scale used in attack calculations.
    /// </summary>
    public float AttackDamageScale = 2f;

    /// <summary>
    /// Random variation applied to damage.
    /// </summary>
    public float DamageVariation = 0.25f;

    /// <summary>
    /// Base damage used in attack calculations.
    /// </summary>
    public float AttackDamageBase = 1f;

    /// <summary>
    /// Initializes a new instance of the BattleManager object
    /// </summary>
    public BattleManager()
    {
    }

    /// <summary>
    /// Handles one-time setup of the object
    /// </summary>
    void Awake()
    {
        // The most recently awakened manager becomes the shared instance.
        Instance = this;
    }

    /// <summary>
    /// Updates the battle phase
    /// </summary>
    void Update()
    {
        UpdateBattlePhase();
    }

    /// <summary>
    /// Begins the battle. Typically this is called by the opponent starting their turn.
    /// </summary>
    public void BeginBattle( TurnManager turnManager, GameObject player, GameObject enemy, GameObject attacker )
    {
        // Every field is reset here, so one manager can run successive battles.
        Stage = 0;
        Players = new List<Creature>();
        Monsters = new List<Creature>();
        m_turnManager = turnManager;
        m_phase = BattlePhases.WaitToStart;
        m_currentEvent = null;
        m_battleTime = 0;
        m_eventQueue = new PriorityQueue<BattleEvent>();
        m_actions = new List<GameObject>();


        // Both sides stop before the defender is turned to face the attacker.
        player.GetComponent<BlockMoveController>().StopMoving();
        enemy.GetComponent<BlockMoveController>().StopMoving();

        GameObject defender = ( player == attacker) ? enemy : player;
        GridDirection attackDir = attacker.GetComponent<GridTransform>().Direction;
        // The defender's facing is read before ForceDirection turns it. The flank test below must
        // use the facing it had when it was caught.
        GridDirection defendDir = defender.GetComponent<GridTransform>().Direction;
        // This is the opposite of the attacker's direction, assuming four directions with
        // opposites two apart. For example, attack direction 1 gives (1 + 2) % 4 = 3, so the
        // defender turns to face the attacker.
        GridDirection defenderLooking = (GridDirection)(((int)attackDir + 2) % 4);
        defender.GetComponent<BlockMoveController>().ForceDirection(defenderLooking);

        // Calculate Penalties for Flanking and Back Attack
        int flankMod = 0;
        // When both face the same way, the attacker is behind the defender.
        if ( defendDir == attackDir )
        {
            flankMod = 2;  // Back stab
        }
        else
        {
            int defendIndex = (int)defendDir;
            int attackIndex = (int)attackDir; 
            // An odd index difference means the two directions are perpendicular, which is a side
            // attack. A difference of 2 means they face each other, so no penalty applies.
            if ( ( Mathf.Max(defendIndex,attackIndex) - Mathf.Min(defendIndex,attackIndex) ) % 2 == 1  )
            {
                flankMod = 1; // flank
            }
        }
        int flankPenalty = (( attacker == player) ? 25 : 50);
        // The delay grows with the square of the modifier. A player attacking adds 25 for a flank
        // and 100 for a back attack. An enemy attacking adds 50 and 200.
        int flankDelay = (flankMod * flankMod * flankPenalty);
        // Only the defending side is delayed. The attacker's side always gets 0.
        int flankDelayPlayer = (attacker == enemy) ? flankDelay : 0;
        int flankDelayEnemy = ( attacker == player ) ? flankDelay : 0;

        if ( flankDelay > 0 )
        {
            Debug.Log(string.Format("Flanking: Attacker {0}, Defender {1} : {2} is delayed {3}", attackDir, defendDir, defender, flankDelay));
        }

        if ( flankDelayPlayer > 0 )
        {
            if ( flankMod == 1 )
            {
                MessageLog.AddMessage("Flanked!");
            }
            else
            {
                MessageLog.AddMessage("Ambushed!");
            }
        }
        else if ( flankDelayEnemy > 0 )
        {
            if (flankMod == 1)
            {
                MessageLog.AddMessage("Enemy Flanked!");
            }
            else
            {
                MessageLog.AddMessage("Surprise Attack!");
            }
        }

        // These lists must exist before AddPlayerToBattle, which appends to them.
        PlayerObjects = new List<GameObject>();
        EnemyObjects = new List<GameObject>();
        AddPlayerToBattle( player, true, flankDelayPlayer );
        AddPlayerToBattle( enemy, false, flankDelayEnemy );
    }

    /// <summary>
    /// Adds a player to the battle.
    /// </summary>
    /// <param name="player">The player to add.</param>
    /// <param name="userControlled">Indicates if the player is under user or AI control.</param>
    /// <param name="flankDelay">Any additional delay as calculated by a flanking penalty.</param>
    public void AddPlayerToBattle( GameObject player, 
                                   bool userControlled, 
                                   int flankDelay = 0)
    {
        // Add a command for each character in the party
        if ( userControlled )
        {
            PlayerObjects.Add( player );
        }
        else
        {
            EnemyObjects.Add( player );
        }

        Party party = player.GetComponent<PartyComponent>().Party;
        foreach(Creature m in party.LivingMembers)
        {
            if ( userControlled )
            {
                // For player control, set the position based on where the player is in the party.
                int index = party.Members.IndexOf( m );
                // The index comes from the full member list, dead members included, so even slots
                // go Left and odd slots go Right. For example, indices 0 and 2 are Left and index
                // 1 is Right.
                m.BattlePosition = ( 0 == ( index % 2 )) ? BattlePosition.Left : BattlePosition.Right;
                m.BattleRow = BattleRow.Front;
            }

            // Adds them to the battle.
            AddCreatureToBattle( m, userControlled, flankDelay );
        }
    }

    /// <summary>
    /// Adds a creature to the battle
    /// </summary>
    public void AddCreatureToBattle( Creature c, bool userControlled, int delay = 0 )
    {
        if ( userControlled )
        {
            // Players are de-duplicated, but Monsters are not, so adding the same monster twice
            // gives it two entries and two commands.
            if (!Players.Contains(c))
            {
                Players.Add(c);
            }
        }
        else
        {
            Monsters.Add( c );
        }
        // The first command is due at the creature's attack time plus any flanking delay, measured
        // from the current battle time.
        c.Active = false;

        // Add a command to the queue.
        AddEvent( new BattleEventCommand( c, userControlled ), c.GetAttackTime() + delay );
    }

    // Handle cleanup
    void EndBattle( bool playerWins )
    {
        foreach ( Creature member in Players )
        {
            member.Active = false;
        }

        foreach ( Creature enemy in Monsters )
        {
            enemy.Active = false;
            enemy.Effects.Clear();
        }

        m_turnManager.BattleOver( playerWins );
        PlayerObjects = null;
        EnemyObjects = null;
        Players = null;
        Monsters = null;
    }

    /// <summary>
    /// Adds a new event to be executed
    /// </summary>
    public void AddEvent( BattleEvent e, int relativeTime = 0 )
    {
        // The time is relative to the current battle time and may be negative. For example, at
        // time 120 a relative time of 30 gives 150.
        e.Time = ( m_battleTime + relativeTime );
        m_eventQueue.Enqueue( e, e.Time );
    }

    public void UpdateBattlePhase()
    {
        switch( m_phase )
        {
            case BattlePhases.WaitToStart:
                // Wait for everything else in the scene to stop moving before proceeding
                // to the actual battle.
                UnityEngine.Object[] objects = FindSceneObjectsOfType( typeof( GameObject ) );
                foreach ( GameObject obj in objects )
                {
                    BlockMoveController controller = obj.GetComponent<BlockMoveController>();

                    if ( ( null != controller ) && ( controller.IsMoving() ) )
                    {
                        // wait for anything still moving...
                        return;
                    }
                }

                m_phase = BattlePhases.NextEvent;

                if ( EnableLogging )
                {
                    Debug.Log( "Battle: " + m_phase );
                }
                break;
            case BattlePhases.NextEvent:
                // Get the top event from the queue.
                BattleEvent topItem = m_eventQueue.Peek();

                // Since command event calculation is deferred, run the calculation so they can sort
                // correctly in the future queue.
                if (topItem is BattleEventCommand)
                {
                    // The owner's turn update runs once per command while it sits at the top of
                    // the queue. The Updated flag stops a second call if the same command is
                    // peeked again.
                    BattleEventCommand command = (BattleEventCommand)topItem;
                    if (!command.Updated)
                    {
                        topItem.Owner.UpdateTurn(this);
                        command.Updated = true;
                    }
                }
                    
                m_currentEvent = m_eventQueue.Dequeue();
                if ( null == m_currentEvent )
                {
                    Debug.LogError( "No action in queue" );
                }

                // Developer option for showing the information about the current battle queue
                if ( ShowQueue )
                {
                    ShowCommandQueue();
                }

                // Update the battle time to the new item time.
                m_battleTime = m_currentEvent.Time;

                // Every command immediately queues the owner's next command at now plus its attack
                // time, so a living creature always has one pending. Commands of dead creatures
                // are removed in EndAction.
                if ( m_currentEvent is BattleEventCommand)
                { 
                    m_phase = BattlePhases.ChooseAction;
                    m_selectedSkill = null;
                    m_selectedTargets = null;

                    // Adds a new event to be the next command in the queue, so we don't forget to add it
                    // later once everything's done.
                    AddEvent( new BattleEventCommand( m_currentEvent.Owner, m_currentEvent.NeedsUserInput ), 
                                                      m_currentEvent.Owner.GetAttackTime());
                    
                    // For the actual skill or other event, it's just executed
                }
                else
                {
                    m_phase = BattlePhases.ExecuteEvent;
                }

                if ( EnableLogging )
                {
                    Debug.Log( "Battle " + m_battleTime + ": " + m_phase + ": " + m_currentEvent );
                }
                break;
            case BattlePhases.ExecuteEvent:
                // The camera focuses on the first non-null target, but only when that target is a
                // Character.
                if ( m_currentEvent is BattleEventTargeted )
                {
                    BattleEventTargeted targetedEvent = (m_currentEvent as BattleEventTargeted);
                    if ( targetedEvent.Targets.Count > 0 )
                    {
                        Creature creature = targetedEvent.Targets.FirstOrDefault( t => ( null != t ) );
                        if ( ( null != creature ) && ( creature is Character ) )
                        {
                            GameObject player = GetPlayer(creature);
                            m_turnManager.SetFocusPlayer( player.transform );
                        }
                    }

                }

                // Execute the battle event
                m_currentEvent.Execute( this );
                // Execute may register actions through AddAction. The next phase waits until all
                // of them report done.
                m_phase = BattlePhases.WaitForCompletion;

                if ( EnableLogging )
                {
                    Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                }
                break;
            case BattlePhases.ChooseAction:
                if (m_currentEvent.NeedsUserInput)
                {
                    m_turnManager.SetFocusPlayer(GetPlayer(m_currentEvent.Owner).transform);

                    // Let them choose options for things to do in the attack
                    m_currentEvent.Owner.Active = true;
                    m_phase = BattlePhases.WaitForUserAction;
                }
                else
                {
                    // Otherwise ask the AI for a behaviour
                    MonsterController controller = m_currentEvent.Owner.Object.GetComponent<MonsterController>();
                    MonsterBehaviour behaviour = controller.ChooseBehaviour( Monsters, Players );

                    if ( null == behaviour )
                    {
                        Debug.LogError("No behaviour selected");
                        // Just attack...
                        m_selectedSkill = m_currentEvent.Owner.AttackSkill;
                        // With no behaviour the AI falls back to its attack skill. ChooseTarget
                        // then takes its non-user branch and picks the default target.
                        m_phase = BattlePhases.ChooseTarget;
                    }
                    else
                    {
                        // AI of some sort has chosen to do a skill instead, so let them skip the target selection 
                        m_selectedSkill = behaviour.Skill ?? m_currentEvent.Owner.AttackSkill;
                        // A behaviour supplies its own targets, so target selection is skipped.
                        m_selectedTargets = behaviour.SelectTarget( m_currentEvent.Owner, Monsters, Players );
                        m_phase = BattlePhases.EnqueueAction ;
                    }
                }

                if ( EnableLogging )
                {
                    Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                }
                break;
            case BattlePhases.ChooseTarget:
                if ( null == m_selectedSkill )
                {
                    Debug.LogError( "Choose target with no valid skill" );
                }

                // Pick ourself
                if ( m_currentEvent.NeedsUserInput )
                {
                    // Exact modes are checked first. The Random bit is tested before the All bit,
                    // so a mode with both picks a single random target.
                    if ( SkillTargetingMode.Self == m_selectedSkill.Targeting)
                    {
                        // Self targeted is just you
                        m_selectedTargets = new List<Creature>();
                        m_selectedTargets.Add( m_currentEvent.Owner );

                        // Move on to the next sequence
                        m_phase = BattlePhases.EnqueueAction;
                    }
                    else if ( SkillTargetingMode.Enemy == m_selectedSkill.Targeting)
                    {
                        Creature defaultTarget = SelectDefaultTarget( m_currentEvent.Owner );
                        m_selectedTargets = new List<Creature>();
                        m_selectedTargets.Add( defaultTarget );
                        m_phase = BattlePhases.EnqueueAction;
                    }
                    else if ( SkillTargetingMode.Friend == m_selectedSkill.Targeting)
                    {
                        // Cleared here so a stale selection from an earlier turn cannot end this
                        // wait early.
                        m_userTargetSelected = false;
                        m_phase = BattlePhases.WaitForUserTarget;
                        MessageLog.SetStatus( m_selectedSkill.Name + ": Choose Target" );

                        PlayerHud playerHud = GetPlayer( m_currentEvent.Owner ).GetComponent<PlayerHud>();
                        playerHud.Mode = PlayerHudMode.Target;
                        // These handlers are removed again both when a target is chosen and on
                        // cancel. Each subscription must have a matching removal.
                        playerHud.OnPlayerSelected += PlayerTargetHandler;
                        playerHud.CanPlayerSelect += PlayerTargetSelector;
                        playerHud.OnSelectionCancel += PlayerTargetCancel;
                        
                    }
                    // Targeting everyone
                    else if( SkillTargetingMode.All == m_selectedSkill.Targeting)
                    {
                        // Monsters are added first, then Players, with no filter on status.
                        m_selectedTargets = new List<Creature>( Monsters );
                        m_selectedTargets.AddRange( Players );
                        m_phase = BattlePhases.EnqueueAction;
                    }
                    // Targeting some subset of the enemies, might be a single target
                    else if ( 0 != (m_selectedSkill.Targeting & SkillTargetingMode.Random ))
                    {
                        // Without the Enemy bit the subset is drawn from Players; with it, from
                        // Monsters.
                        bool isPlayer = ( 0 == (m_selectedSkill.Targeting & SkillTargetingMode.Enemy));

                        List<Creature> targets = (isPlayer) ? Players : Monsters;
                        m_selectedTargets = new List<Creature>();
                        // Only living creatures are candidates for the random pick.
                        m_selectedTargets.Add( RandomEx.FromArray( targets.Where( c => c.Status == CreatureStatus.Alive ) ) );
                        m_phase = BattlePhases.EnqueueAction;
                    }
                    else if( 0 != (m_selectedSkill.Targeting & SkillTargetingMode.All ))
                    {
                        // Targeting all friendlies or enemies
                        bool isPlayer = (0 == ( m_selectedSkill.Targeting & SkillTargetingMode.Enemy));
                        List<Creature> targets = (isPlayer) ? Players : Monsters;
                        m_selectedTargets = new List<Creature>( targets );
                        m_phase = BattlePhases.EnqueueAction;
                    }
                    else
                    {
                        Debug.LogError( "Unsupported targeting mode " + m_selectedSkill.Targeting );
                    }
                }
                else
                {
                    // Otherwise the AI is deciding these.
                    Creature defaultTarget = SelectDefaultTarget( m_currentEvent.Owner );
                    m_selectedTargets = new List<Creature>();
                    m_selectedTargets.Add( defaultTarget );
                    m_phase = BattlePhases.EnqueueAction;
                    
                }
                if ( EnableLogging )
                {
                    Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                }
                break;
            case BattlePhases.WaitForTimer:

                // Handle custom delays in an action
                m_waitTimer -= Time.deltaTime;
                // The timer counts down in seconds of frame time. On expiry the current event is
                // executed again.
                if ( m_waitTimer <= 0.0f )
                {
                    m_phase = BattlePhases.ExecuteEvent;

                    if ( EnableLogging )
                    {
                        Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                    }
                }
                break;
            case BattlePhases.WaitForUserAction:
                if ( m_userActionSelected )
                {
                    // Assigning SelectionMode also destroys any open skill or item menu.
                    SelectionMode = ActionSelectMode.None;
                    m_currentEvent.Owner.Active = false;
                    m_userActionSelected = false;

                    // Null selected skill is to pass
                    if ( null == m_selectedSkill )
                    {
                        m_phase = BattlePhases.EndAction;
                    }
                    else
                    {
                        m_phase = BattlePhases.ChooseTarget;
                    }
                    if ( EnableLogging )
                    {
                        Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                    }
                }
                break;
            case BattlePhases.WaitForUserTarget:
                if ( m_userTargetSelected )
                {
                    // Clean up the player selection interface.
                    PlayerHud playerHud = GetPlayer( m_currentEvent.Owner ).GetComponent<PlayerHud>();
                    playerHud.Mode = PlayerHudMode.Default;
                    playerHud.OnPlayerSelected -= PlayerTargetHandler;
                    playerHud.CanPlayerSelect -= PlayerTargetSelector;
                    playerHud.OnSelectionCancel -= PlayerTargetCancel;
                    MessageLog.ClearStatus();
                    // This resets the action flag. The target flag is cleared again before the
                    // next target wait.
                    m_userActionSelected = false;
                    m_currentEvent.Owner.Active = false;
                    m_phase = BattlePhases.EnqueueAction;
                    if ( EnableLogging )
                    {
                        Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                    }
                }
                break;
            case BattlePhases.EnqueueAction:
                if ( m_selectedSkill is UseItemSkill )
                {
                    // The item leaves the inventory when the action is queued, before the skill
                    // event executes.
                    Game.Inventory.Remove( ( m_selectedSkill as UseItemSkill ).Item );
                }
                // PreExecute runs with the owner's level and the final target list before the
                // skill event is queued.
                m_selectedSkill.PreExecute( this, m_currentEvent.Owner.Level, m_currentEvent.Owner, m_selectedTargets );

                // Relative time -1 schedules the skill event one unit before the current battle
                // time. That puts it ahead of the follow-up command, which was queued at now plus
                // the attack time, so the chosen skill is the next thing dequeued.
                AddEvent( new BattleEventSkill( m_currentEvent.Owner, m_selectedTargets, m_selectedSkill ), -1 );

                m_selectedTargets = null;
                m_selectedSkill = null;
                // This goes straight to EndTurn and skips EndAction. The skill event itself then
                // runs through NextEvent, ExecuteEvent, WaitForCompletion and EndAction like any
                // other event.
                m_phase = BattlePhases.EndTurn;
                if ( EnableLogging )
                {
                    Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                }
                break;
            // Wait for all actions to complete
            case BattlePhases.WaitForCompletion:
                if ( m_actions.Count > 0 )
                {
                    // Stepping i back after RemoveAt keeps the element that slid into slot i from
                    // being skipped.
                    for( var i = 0; i < m_actions.Count; i++ )
                    {
                        if ( m_actions[i].GetComponent<BattleAction>().IsDone())
                        {
                            Destroy( m_actions[i] );
                            m_actions.RemoveAt( i );
                            i--;
                        }
                    }
                }
                else
                {
                    m_currentEvent = null;
                    m_phase = BattlePhases.EndAction;
                    if ( EnableLogging )
                    {
                        Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                    }
                }
                break;
            // Cleanup
            case BattlePhases.EndAction:
                // Queued events whose owner is no longer alive are dropped before deaths are
                // processed, so dead creatures never act again.
                m_eventQueue.RemoveAll( cmd => ( cmd.Owner.Status != CreatureStatus.Alive ) );

                // Process deaths.
                bool monstersKilled = false;
                foreach( Creature enemy in Monsters )
                {
                    if ( enemy.Status != CreatureStatus.Alive )
                    {
                        if ( EnableLogging )
                        {
                            Debug.Log( enemy.Object.ToString() + " Killed" );
                        }

                        // Kill runs for every non-living monster on each pass, not only those that
                        // died in this action.
                        enemy.Object.GetComponent<MonsterController>().Kill( 0.5f );
                        monstersKilled = true;
                    }
                }
                

                // Fixup position if the monster in the front row dies
                if ( monstersKilled )
                {
                    // Find the living monsters of the rear and front rows.
                    var liveRearRow = Monsters.Where(c => c.Status == CreatureStatus.Alive && c.BattleRow == BattleRow.Rear );
                    // Both Where queries are deferred and re-evaluated on each use. A rear monster
                    // promoted earlier in the loop below therefore already counts as front row for
                    // the rear monsters checked after it.
                    var liveFrontRow = Monsters.Where(c => c.Status == CreatureStatus.Alive && c.BattleRow == BattleRow.Front );

                    // Move a rear monster up when nobody is left in front of it.
                    foreach ( Creature rear in liveRearRow )
                    {
                        // Positions are compared as bit flags, so a front monster blocks a rear
                        // one when they share any position bit, not only on an exact match.
                        if ( liveFrontRow.Where( c => ( c.BattlePosition & rear.BattlePosition ) != 0 ).Count() == 0 )
                        {
                            rear.BattleRow = BattleRow.Front;
                        }
                    }
                }

                m_phase = BattlePhases.EndTurn;

                if ( EnableLogging )
                {
                    Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                }

                break;
            // End the turn, making sure all the monsters are done their death animation
            // if any but still allowing the action of other processes to complete beforehand.
            case BattlePhases.EndTurn:
                // The turn does not advance until every monster controller reports done, which
                // lets death animations finish.
                bool allDone = true;
                foreach( Creature enemy in Monsters )
                {
                    bool done = enemy.Object.GetComponent<MonsterController>().IsDone();
                    if ( !done && EnableLogging )
                    {
                        Debug.Log( enemy.Object.ToString() + " Not Done, Wait" );
                    }
                    allDone = allDone && done;
                }
                if ( allDone )
                {
                    if ( IsBattleFinished() )
                    {
                        // If both sides are wiped out at once, no player is living and the battle
                        // counts as a loss.
                        int playersLiving = Players.Sum( c => ( ( c.Status == CreatureStatus.Alive ) ? 1 : 0 ) );
                        if ( playersLiving > 0 )
                        {
                            EndBattle( true );
                        }
                        else
                        {
                            EndBattle( false );
                        }
                    }

                    // The phase returns to NextEvent even when the battle has just ended.
                    m_phase = BattlePhases.NextEvent;
                    if ( EnableLogging )
                    {
                        Debug.Log( "Battle " + m_battleTime + ": " + m_phase );
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Determines if the battle is finished, which means all red or blue are dead
    /// </summary>
    bool IsBattleFinished()
    {
        int playersLiving = Players.Sum( p => ( CreatureStatus.Alive == p.Status) ? 1 : 0);
        int enemiesLiving = Monsters.Sum( p => ( CreatureStatus.Alive == p.Status ) ? 1 : 0);

        // A side with no members counts as having zero living and ends the battle.
        return ( ( 0 == enemiesLiving ) || ( 0 == playersLiving ));
    }

    // Determines if a target in a list is eligible for targeting by the created skill.
    private bool PlayerTargetSelector( Creature target )
    {
        // Nothing is selectable while no skill is chosen.
        if ( null != m_selectedSkill )
        {
            return m_selectedSkill.CanTarget( target );
        }
        return false;
    }

    private void PlayerTargetCancel()
    {
        // Clean up the player selection interface.
        PlayerHud playerHud = GetPlayer( m_currentEvent.Owner ).GetComponent<PlayerHud>();
        playerHud.Mode = PlayerHudMode.Default;
        playerHud.OnPlayerSelected -= PlayerTargetHandler;
        playerHud.CanPlayerSelect -= PlayerTargetSelector;
        playerHud.OnSelectionCancel -= PlayerTargetCancel;
        MessageLog.ClearStatus();

        // Reselect other options
        m_selectedSkill = null;
        m_selectedTargets = null;
        // Back to ChooseAction, which marks the owner active again and waits for a new choice.
        m_phase = BattlePhases.ChooseAction;
    }

    /// <summary>
    /// Handles target selection from the user.
    /// </summary>
    private void PlayerTargetHandler( Creature selected )
    {
        // The list is created lazily because a friend-targeted skill enters the wait with no list
        // yet.
        if ( null == m_selectedTargets ) 
        {
            m_selectedTargets = new List<Creature>();
        }
        m_selectedTargets.Add( selected );

        // If the skill doesn't allow more than one target, assume we're done with
        // target selection.
        if ( 0 == ( m_selectedSkill.Targeting & SkillTargetingMode.All ) )
        {
            m_userTargetSelected = true;
        }
    }

    // Delays the command in time
    public void DelayCommand( Creature creature, int delay )
    {
        // Copy the list of commands we need to reorder.  This is because our priority queue has no update
        // method, which would be slightly faster.
        List<BattleEvent> commands = m_eventQueue.Where(e => ( e is BattleEventCommand ) && ( e.Owner == creature ) ).ToList();

        // Remove all the events that we want to reorder.
        m_eventQueue.RemoveAll( e => commands.Contains( e ) );

        // Re-enqueue each event after updating its position
        foreach( BattleEvent e in commands )
        {
            // Events are removed before their Time changes, because queue order is fixed when an
            // event is enqueued. Only this creature's command events move; queued skill events
            // keep their time.
            e.Time += delay;
            m_eventQueue.Enqueue( e, e.Time);
        }
    }
    /// <summary>
    /// Draws GUI Graphics for the battle
    /// </summary>
    void OnGUI()
    {
        // Draw player stats over top of battle profiles
        if ( DisplayStats )
        {
            float statRow = 0.0f;
            foreach ( Creature enemy in Monsters )
            {
                // MP uses format slots {5} and {6}, so the argument order must stay as it is. Rows
                // are spaced 11 units apart.
                GameUI.Label( new Rect( GameUI.BattleProfileWidth * GameUI.Scale + 4,
                                        statRow,
                                        240 * GameUI.Scale,
                                        32 ),
                              string.Format( enemy.ClassName + "(" + enemy.Level + ") : HP {0}/{1} MP {5}/{6} A {2}/D {3}/E {4}",
                              enemy.Stats.HP,
                              enemy.Stats.MaxHP,
                              enemy.Stats.Attack,
                              enemy.Stats.Defense,
                              enemy.Stats.Dodge, 
                              enemy.Stats.MP,
                              enemy.Stats.MaxMP ) );
                statRow += 11;
            }
        }

        // Draw Battle UI for the player
        GameUI.Setup();
        float iconSize = 40.0f;
        float padSize = 2.0f;
        // With a 40 icon and 2 padding, buttons are 36 wide. Four buttons span (2 + 36) * 4 = 152,
        // centred across the screen.
        float btnSize = iconSize - padSize * 2;
        float yOffset = GameUI.ScreenHeight - iconSize + padSize;
        string[] actions = { "Attack", "Skill", "Item", "Pass" };
        GameUI.IconTypes[] icons = { GameUI.IconTypes.Attack,
            GameUI.IconTypes.Skill,
            GameUI.IconTypes.Item,
            GameUI.IconTypes.Hourglass };

        float totalWidth = ( padSize + btnSize ) * actions.Length;
        float xOffset = ((GameUI.ScreenWidth - totalWidth) / 2);

        if ( BattlePhases.WaitForUserAction == m_phase )
        {
            float actionPos = xOffset;
            for( int i = 0; i < actions.Length; i++ )
            {
                string action = actions[i];
                if ( GameUI.ButtonSilent( actionPos, yOffset, icons[i] ) )
                {
                    // Buttons are matched by their label text. Any label not handled below,
                    // including "Attack", falls through to the basic attack.
                    if ( "Skill" == action )
                    {
                        // Pressing the same button while its menu is open closes it.
                        if ( SelectionMode != ActionSelectMode.Skills )
                        {
                            SelectionMode = ActionSelectMode.Skills;
                            // SelectionMode is set before the menu is created and assigned to
                            // m_activeMenu, because the setter destroys whatever m_activeMenu
                            // holds.
                            BattleSkillUI skillUI = Instantiate( BattleSkillMenu ) as BattleSkillUI;
                            skillUI.Executor = m_currentEvent.Owner;
                            skillUI.SkillMode = SkillType.Combat;
                            m_activeMenu = skillUI.gameObject;
                            skillUI.OnUsed += (( skill ) =>
                                                {
                                        m_selectedSkill = skill;
                                        m_userActionSelected = true;
                                }
                                );
                            skillUI.OnCancel += (() =>
                                                {
                                        SelectionMode = ActionSelectMode.None;
                                }
                                );
                        }
                        else
                        {
                            SelectionMode = ActionSelectMode.None;
                        }
                    }
                    else if ( "Pass" == action )
                    {
                        // The active player passes
                        m_userActionSelected = true;
                        m_selectedSkill = null;
                    }
                    else if ( "Item" == action )
                    {
                        if ( SelectionMode != ActionSelectMode.Items )
                        {
                            SelectionMode = ActionSelectMode.Items;    
                            BattleItemUI itemUI = Instantiate( BattleItemMenu ) as BattleItemUI;
                            itemUI.Executor = m_currentEvent.Owner;
                            itemUI.ItemFilter = SkillType.Combat;
                            m_activeMenu = itemUI.gameObject;
                            itemUI.OnUsed += (( item ) =>
                                {
                                    // Each item use creates a new UseItemSkill instance to carry
                                    // the item.
                                    UseItemSkill skill = ScriptableObject.CreateInstance<UseItemSkill>();
                                    skill.Item = (item as UsableItem);
                                    m_selectedSkill = skill;
                                    m_userActionSelected = true;
                                }
                            );
                            itemUI.OnCancel += (() =>
                                {
                                    SelectionMode = ActionSelectMode.None;
                                }
                                );
                        }
                        else
                        {
                            SelectionMode = ActionSelectMode.None;
                        }
                    }
                    else
                    {
                        // Otherwise use the basic attack
                        m_selectedSkill = m_currentEvent.Owner.AttackSkill;
                        m_userActionSelected = true;
                    }
                }
                actionPos += ( btnSize + padSize );
            }
        }
    }

    /// <summary>
    /// Selects a default target for targeting, returns null if none is possible.
    /// </summary>
    public Creature SelectDefaultTarget( Creature actor )
    {
        // Monsters target Players, and every other actor targets Monsters.
        return SelectDefaultTarget( actor, (( actor is Monster ) ? Players : Monsters ) );
    }

    /// <summary>
    /// Selects a potential target for attacking.  This is usually the frontmost alive with the correct party
    /// selected.
    /// </summary>
    public static Creature SelectDefaultTarget( Creature actor, IEnumerable<Creature> targetParty )
    {
        // Targets are sought in order: same column front row, then front row at exactly the
        // actor's position combined with Center, then Center front row, then any front row, then
        // anyone living.
        Creature target = null;

        // Select first alive from the attacker's column
        Creature[] targets = targetParty.Where( c => ( null != c ) && 
                                                     ( CreatureStatus.Alive == c.Status ) && 
                                                     ( c.BattlePosition == actor.BattlePosition ) && 
                                                     ( c.BattleRow == BattleRow.Front ) ).ToArray();
        // This match requires the combined flags exactly, not just overlap.
        if ( targets.Length == 0 )
        {
            // Select first alive from the either row
            targets = targetParty.Where( c => ( null != c ) &&
                                                        ( CreatureStatus.Alive == c.Status ) &&
                                                        ( c.BattlePosition == ( actor.BattlePosition | BattlePosition.Center ) ) &&
                                                        ( c.BattleRow == BattleRow.Front ) ).ToArray();
        }

        if ( targets.Length == 0 )
        {
            // If nobody's left, try the center column
            targets = targetParty.Where( c => ( null != c ) &&
                                                        ( CreatureStatus.Alive == c.Status ) &&
                                                        ( c.BattlePosition == BattlePosition.Center ) &&
                                                        ( c.BattleRow == BattleRow.Front ) ).ToArray();
        }

        if ( targets.Length == 0 )
        {
            // If nobody's left, try the front row from either side
            targets = targetParty.Where( c => ( null != c ) &&
                                                        ( CreatureStatus.Alive == c.Status ) &&
                                                        ( c.BattleRow == BattleRow.Front )).ToArray();
        }

        if ( targets.Length == 0 )
        {
            // If nobody's left, try everyone.
            targets = targetParty.Where( c => ( null != c ) && ( CreatureStatus.Alive == c.Status ) ).ToArray();
        }

        // Pick a random target from those available.  This could actually be the attacker
        // if they are not confused.
        if ( targets.Length > 0 )
        {
            // The integer Random.Range excludes its upper bound, so the index always lies within
            // the array.
            target = targets[ UnityEngine.Random.Range( 0, targets.Length ) ];
        }

        // If we got nobody, something is wrong.
        if ( null == target )
        {
            Debug.LogError("No target available for " + actor );
        }
        return target;
    }

    /// <summary>
    /// Adds an action that has been created by applying various skills.  This is a one-shot
    /// animation, it defines itself as done by setting the done flag.
    /// </summary>
    public void AddAction( GameObject action )
    {
        // Each action object needs a BattleAction component. WaitForCompletion destroys it once it
        // reports done.
        m_actions.Add( action );
    }

    /// <summary>
    /// Debug output the list of events to process
    /// </summary>
    [ContextMenu("Show Command Queue")]
    public void ShowCommandQueue()
    {
        Debug.Log( string.Format( "Battle: {0}", m_battleTime ) );
        if ( m_currentEvent != null )
        {
            Debug.Log( string.Format( "\tCurrent: {0}: {1}", m_currentEvent.Time, m_currentEvent.ToString() ) );   
        }

        foreach ( BattleEvent e in m_eventQueue ) 
        {
            Debug.Log( string.Format( "\t{0}: {1}", e.Time, e.ToString()) );
        }
    }

    // Gets the game object for the player based on character id
    private GameObject GetPlayer( Creature creature )
    {
        // The object is matched by party reference. Null is returned when no player object holds
        // the creature's party.
        foreach( Transform t in Dungeon.Instance.Players )
        {
            PartyComponent partyComponent = t.GetComponent<PartyComponent>();
            if ( partyComponent.Party == creature.Party )
            {
                return t.gameObject;
            }
        }
        return null;
    }
}
