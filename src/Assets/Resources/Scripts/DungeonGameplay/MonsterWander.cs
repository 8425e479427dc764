/*
 * Moves a roaming monster group around the grid, one tick per UpdateTurn call. Every MoveRate
 * ticks it either turns a random way or steps with MoveTo, and it destroys itself once its party
 * has no living members.
 */
using UnityEngine;

[RequireComponent( typeof( BlockMoveController ) )]
public class MonsterWander : MonoBehaviour
{
	public enum RoamingGroupType { Normal, Boss, Roaming }
	public float MoveRate = 2.0f;
	public float TurnRate = 0.5f;
	public int GroupType = 0;

	private float m_moveTimer;
	private BlockMoveController m_mover;
	
	/// <summary>
	/// Seeding the timer with the instance ID modulo MoveRate staggers groups so they don't all act
	/// on the same turn.
	/// </summary>
	void Start() {
		m_mover = GetComponent<BlockMoveController>();
		if(MoveRate >= 1.0f) {
			m_moveTimer = gameObject.GetInstanceID() % (int)MoveRate;
		}
		else {
			m_moveTimer = 0.0f;
		}
	}
	
	void UpdateTurn() {
		m_moveTimer++;
		
		// With MoveRate 2 and the timer at 1, ticks take it to 2 (no act) and then 3 (act, back to
		// 1), so the group acts every second turn. TurnRate is the chance of turning instead of
		// moving.
		if(m_moveTimer > MoveRate) {
			m_moveTimer -= MoveRate;
			
			bool turn = Random.value < TurnRate;
			if(turn) {
				if(Random.value >= 0.5f) {
					m_mover.Turn(1);
				}
				else {
					m_mover.Turn(-1);
				}
			}
			else {
				m_mover.MoveTo(GridDirection.North);
			}
		}

		if (GetComponent<PartyComponent>().Party.NumLivingMembers == 0)
		{
			Object.Destroy(gameObject);
		}
	}
}
