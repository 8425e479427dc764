/*
 * Drives how one monster sprite looks and moves in battle, each frame. Update counts down the jump
 * offset, spawns damage text for pending effects, speeds the animation at low HP and works out a
 * facing index from the player's grid direction. It also fades the monster out after Kill, blinks
 * it during Flash and eases it toward its row slot. IsDone reports when fade and flash have
 * finished. ChooseBehaviour picks a random action among the valid behaviours with the highest
 * weight.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MonsterController : MonoBehaviour 
{
	/// <summary>
	/// Flash state: m_flashTimer is the blink time left, m_nextFlash counts down to the next
	/// visibility toggle, and m_flashRate is the interval between toggles.
	/// </summary>
	private float m_flashTimer = 0.0f;
	private float m_nextFlash = 0.0f;
	private float m_flashRate = 0.0f;
	private bool m_flashState = false;

	private bool m_hidden = false;
	private bool m_killing = false;
	private bool m_killed = false;

	private float m_fadeTime;
	private float m_fadeTimer;

	private bool m_jumping = false;
	protected float m_jumpOffset;
	private float m_jumpTimer;

	public int NumFrames = 4;
	public int Frame = 0;

	public float AngleSpread = 0.0f;
	
	public Monster Creature { get; set; }
	public bool SingleRow { get; set; }

	public bool DebugBehaviour = false;

	public int Direction = 0;

	/// <summary>
	/// Hidden or killed counts as done even if a flash is still running. A fade in progress is not
	/// done. A jump is never waited on.
	/// </summary>
	public bool IsDone() {
		if (m_hidden)
			return true;
		if (m_killed)
			return true;
		if (m_killing)
			return false;
		if (m_flashTimer > 0.0f)
			return false;

		return true;
	}

	/// <summary>
	/// The first toggle happens one rate interval after the call.
	/// </summary>
	public void Flash(float length, float rate) {
		m_flashTimer = length;
		m_flashRate = rate;
		m_nextFlash = m_flashRate;
	}

	/// <summary>
	/// Ignored while a fade is already running. The fade lasts speed seconds.
	/// </summary>
	public void Kill(float speed) {
		if (m_killing)
			return;

		m_fadeTime = speed;
		m_fadeTimer = speed;
		m_killing = true;
		m_killed = false;
	}

	/// <summary>
	/// For half a second the monster is pushed 0.5 units along local z; further calls before it
	/// lands are ignored.
	/// </summary>
	public void Jump() {
		if (m_jumping)
			return;
		m_jumping = true;
		m_jumpOffset = 0.5f;
		m_jumpTimer = 0.5f;
	}

	/// <summary>
	/// Makes every material fully transparent at once, and Update does nothing from then on.
	/// </summary>
	public void Hide() {
		m_hidden = true;
		var renderMeshes = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer rm in renderMeshes) {
			foreach (Material m in rm.materials) {
				m.color = new Color(m.color.r, m.color.g, m.color.b, 0.0f);
			}
		}
	}

	/// <summary>
	/// Turns the unsigned 0–180 angle into 0–360 around up. Example: a target 90 degrees on the
	/// side where AngleDir gives -1 yields 270.
	/// </summary>
	static float FullAngle(Vector3 forward, Vector3 target, Vector3 up) {
		float angle = Vector3.Angle(forward, target);
		if (AngleDir(forward, target, up) == -1.0f) {
			return 360.0f - angle;
		}
		else {
			return angle;
		}
	}

	// Gives -1 if left, 0 if infront, 1 if right
	static float AngleDir(Vector3 forward, Vector3 target, Vector3 up) {
		Vector3 perp = Vector3.Cross(forward, target);
		float dir = Vector3.Dot(perp, up);

		if (dir > 0.0f) {
			return 1.0f;
		} else if (dir < 0.0f) {
			return -1.0f;
		} else {
			return 0.0f;
		}
	}

	public void UpdatePosition() {
		// A lerp factor of deltaTime*1.5 moves about 2.5% of the remaining distance per frame at
		// 60 fps, an ease-out rather than a fixed speed.
		transform.localPosition = Vector3.Lerp(transform.localPosition, PartyPosition(Creature.BattleRow, Creature.BattlePosition), Time.deltaTime * 1.5f);
	}
	
	/// <summary>
	/// Example: Left in the Front row with SingleRow false gives (-0.25, 0, 0.15). Other positions
	/// keep x at 0, and SingleRow drops the row depth. The jump offset is added last.
	/// </summary>
	public virtual Vector3 PartyPosition(BattleRow battleRow, BattlePosition battlePos) {
		Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);
		
		switch(battlePos) {
		case BattlePosition.Left:
			offset.x = -0.25f;
			break;
		case BattlePosition.Right:
			offset.x = 0.25f;
			break;
		}

		if(!SingleRow) {
			switch(battleRow) {
			case BattleRow.Front:
				offset.z = 0.15f;
				break;
			case BattleRow.Rear:
				offset.z = -0.15f;
				break;
			}
		}

		offset.z += m_jumpOffset;
		
		return offset;
	}

	void Update() {

		// Killed or hidden monsters stop all per-frame work, including position updates.
		if (m_killed)
			return;
		if (m_hidden)
			return;

		if (m_jumping) {
			m_jumpTimer -= Time.deltaTime;
			if (m_jumpTimer <= 0.0f) {
				m_jumping = false;
				m_jumpOffset = 0.0f;
			}
		}

		// Show new effects
		foreach (var e in Creature.Effects) {
			if (e is BattleEffectDamage) {
				var dmg = e as BattleEffectDamage;
				Transform damageEffect = GameUI.CreateDamageText(dmg.Damage, dmg.DamageType);
				damageEffect.position += transform.position - Camera.main.transform.forward * 0.1f;
				damageEffect.localRotation = transform.rotation;
			}
		}
		// Clearing after the loop makes each effect spawn its text only once.
		Creature.Effects.Clear();

		// The animation runs 1.5x when HP is at or below a third of MaxHP; for example, MaxHP 30
		// and HP 10 plays fast.
		GetComponent<SpriteAnimator>().PlaybackSpeed = 
			(Creature.Stats.HP <= (Creature.Stats.MaxHP / 3)) ?
				1.5f :
				1.0f;
		
		GridTransform dungeonPos = transform.parent.GetComponent<GridTransform>();
		GridTransform playerDungeonPos = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();

		// Uses the enum integers of both facings: equal facings give 2, facings two steps apart
		// give 0, and one or three apart give 1.
		int group = (int)dungeonPos.Direction;
		int player = (int)playerDungeonPos.Direction;
		int d = Mathf.Abs(player - group);
		Direction = Mathf.Abs(2 - d);
		
		if(m_killing) {
			m_fadeTimer -= Time.deltaTime;
			// Alpha is the fraction of fade time left; with speed 2, after 0.5 s alpha is 0.75.
			// m_killed is set once the timer reaches zero.
			float alpha = Mathf.Clamp01(m_fadeTimer / m_fadeTime);
			
			// Fade away!
			var renderMeshes = gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer rm in renderMeshes) {
				foreach(Material m in rm.materials) {
					m.color = new Color(m.color.r, m.color.g, m.color.b, alpha);
				}
			}
			if(m_fadeTimer <= 0.0f) {
				m_killed = true;
			}
		}
		if(m_flashTimer > 0.0f) {
			m_flashTimer -= Time.deltaTime;
			m_nextFlash -= Time.deltaTime;
			
			bool swap = false;
			if(m_nextFlash <= 0.0f) {
				swap = true;
				m_flashState = !m_flashState;
				// Adding the rate, rather than resetting to it, keeps the blink cadence steady
				// when a frame overshoots.
				m_nextFlash += m_flashRate;
			}
			// When the flash ends the state is forced off, so materials return to alpha 1 and the
			// monster stays visible.
			if(m_flashTimer <= 0.0f) {
				swap = true;
				m_flashState = false;
			}
			if(swap) {
				var renderMeshes = gameObject.GetComponentsInChildren<MeshRenderer>();
				foreach(MeshRenderer rm in renderMeshes) {
					foreach(Material m in rm.materials) {
						m.color = new Color(m.color.r, m.color.g, m.color.b, m_flashState ? 0 : 1);
					}
				}
			}
		}
		
		UpdatePosition();
	}

	/// <summary>
	/// A behaviour is valid when it has no skill or its skill can run, and its conditions hold. The
	/// result is null when none are valid. Only the top-weight ties stay in the draw: weights 1, 3
	/// and 3 leave a random one of the two 3s.
	/// </summary>
	public MonsterBehaviour ChooseBehaviour(List<Creature> allies, List<Creature> enemies) {

		MonsterBehaviourSet behaviours = Creature.MonsterClass.Behaviour;

		List<MonsterBehaviour> validBhvs = behaviours.AllBehaviours.Where(bhv => ((bhv.Skill == null || bhv.Skill.CanExecute(Creature)) && bhv.ConditionsSatisfied(Creature, allies, enemies))).ToList();

		DebugBehaviour = true;
		if(DebugBehaviour) {
			string s = Creature + " behaviours :\n";
			foreach(var behaviour in validBhvs) {
				s += behaviour + "\n";
			}
			Debug.Log(s);
		}
		if(validBhvs.Count() == 0) {
			return null;
		}

		float maxWeight = validBhvs.Max(b => b.Weight) ;
		validBhvs.RemoveAll(b => b.Weight < maxWeight);

		return RandomEx.FromArray(validBhvs);
	}
}
