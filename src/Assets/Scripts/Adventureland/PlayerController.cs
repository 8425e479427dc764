/*
 * Queues the player's next dungeon action and hands it to the turn system. Each public Act method
 * replaces the single pending action, so only the latest input before a turn is kept. While the
 * game is not paused and is in adventure mode, Update reports a pending action to the TurnManager
 * on the "AdventureManager" object. It does this every frame until UpdatePlayerTurn carries the
 * action out through the BlockMoveController and clears it. Leaving adventure mode discards the
 * pending action.
 */
using UnityEngine;

/// <summary>
/// Controller script attached to the party icon to handle movement around the dungeon
/// </summary>
[RequireComponent(typeof(BlockMoveController))]
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Types of actions the user can perform
    /// </summary>
    enum UserActions
    {
        Move,
        Turn,
        Idle
    }

    /// <summary>
    /// Holds as much information as the game needs about the user's intended action
    /// </summary>
    class UserAction
    {
        public UserActions action;
        public GridDirection direction;
        public int rotation;

        public UserAction(UserActions actionType)
        {
            action = actionType;
        }
    }
    /// <summary>
    /// Pending action, where null means nothing to do. Each Act call overwrites it, and it is
    /// cleared when executed or when the mode leaves Adventure.
    /// </summary>
    UserAction m_nextAction;

    BlockMoveController m_mover;

    TurnManager m_turnManager = null;

    void Start()
    {
        m_turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
        m_mover = GetComponent<BlockMoveController>();
    }

    #region Input Handling
    public void ActIdle()
    {
        m_nextAction = new UserAction(UserActions.Idle);
    }

    public void ActMove(GridDirection dir)
    {
        m_nextAction = new UserAction(UserActions.Move);
        m_nextAction.direction = dir;
    }

    public void ActTurn(int rot)
    {
        m_nextAction = new UserAction(UserActions.Turn);
        m_nextAction.rotation = rot;
    }
    #endregion

    void Update()
    {
        if (m_turnManager.Paused)
            return;

        if (TurnManager.TurnModes.Adventure != m_turnManager.Mode)
        {
            // Drops input given outside adventure mode so it is not acted on when adventuring
            // resumes.
            m_nextAction = null;
            return;
        }

        if (null != m_nextAction)
        {
            m_turnManager.UserActed();
        }
    }

    void UpdatePlayerTurn()
    {
        if (null != m_nextAction)
        {
            switch (m_nextAction.action)
            {
                case UserActions.Idle:
                    break;
                case UserActions.Move:
                    m_mover.MoveTo(m_nextAction.direction);
                    break;
                case UserActions.Turn:
                    m_mover.Turn(m_nextAction.rotation);
                    break;
                default:
                    break;
            }

            // Clearing the action here is what stops Update from reporting it to the TurnManager
            // again.
            m_nextAction = null;
        }
    }
}
