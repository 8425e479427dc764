/*
 * Moves a grid-bound object one tile at a time: the new tile is booked in the dungeon's
 * BlockGridManager at once, then Update slides or turns the transform toward it over MoveTime
 * seconds. A move is refused when a collider lies within one tile ahead, when a creature stands on
 * the target tile, or, for a wanderer, when that tile is closed to monsters.
 */
using UnityEngine;

[RequireComponent(typeof(GridTransform))]
public class BlockMoveController : MonoBehaviour
{
	public float MoveTime = 0.2f;

	private BlockGridManager m_grid;
	private GridTransform m_gridTransform;
	private Vector3 m_fromPosition;
	private Vector3 m_toPosition;
	private Quaternion m_fromRotation;
	private Quaternion m_toRotation;
	private float m_timer;

	void Awake() {
		m_gridTransform = GetComponent<GridTransform>();
		m_gridTransform.Reset();
		m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();
		m_grid.Register(m_gridTransform);
	}

	void OnDestroy() {
		// The Unity bool test is false once the manager's object is destroyed, so no call goes to
		// it then.
		if(m_grid) {
			m_grid.Unregister(m_gridTransform);
		}
	}

	public bool IsMoving() {
		return m_timer > 0.0f;
	}

	public void MoveTo(GridDirection dir) {
		// dir is relative to the facing: facing value 3 with dir value 2 gives (3 + 2) % 4 = 1.
		GridDirection heading = (GridDirection)(((int)m_gridTransform.Direction + (int)dir) % 4);
		Point from = m_gridTransform.Position;
		Point to = from + GridTransform.DirectionToPoint(heading);
		Vector3 step = new Vector3(to.X - from.X, 0.0f, to.Y - from.Y);
		RaycastHit hit;
		if(Physics.Raycast(new Ray(transform.position + new Vector3(0.0f, 0.5f, 0.0f), step), out hit, 1.0f)) {
			return;
		}
		bool monster = GetComponent<MonsterWander>() != null;
		foreach(GameObject go in m_grid.FindObjects(to)) {
			if(go.layer == (int)GameManager.Layers.Creature || (monster && go.GetComponent<GridTransform>().MonsterCannotEnter)) {
				return;
			}
		}
		// The grid takes the new tile before the slide starts, so other movers see it as occupied
		// at once.
		m_grid.MoveTo(m_gridTransform, from, to);
		Animate(step, m_gridTransform.Rotation);
	}

	public void Turn(int rotation) {
		// The double modulo keeps negative turns in 0..3: facing 0 turned by -1 gives (-1 % 4 + 4)
		// % 4 = 3.
		ForceDirection((GridDirection)((((int)m_gridTransform.Direction + rotation) % 4 + 4) % 4));
	}

	public void StopMoving() {
		if(IsMoving()) {
			m_timer = 0.0f;
			transform.position = m_toPosition;
			transform.rotation = m_toRotation;
		}
	}

	public void ForceDirection(GridDirection dir) {
		m_gridTransform.Direction = dir;
		Animate(Vector3.zero, m_gridTransform.Rotation);
	}

	public void ForceDirectionImmediate(GridDirection dir) {
		StopMoving();
		m_gridTransform.Direction = dir;
		transform.rotation = m_gridTransform.Rotation;
	}

	private void Animate(Vector3 step, Quaternion rotation) {
		// Finishing the running animation first makes the new one start from the exact previous
		// target.
		StopMoving();
		m_fromPosition = transform.position;
		m_fromRotation = transform.rotation;
		m_toPosition = m_fromPosition + step;
		m_toRotation = rotation;
		m_timer = MoveTime;
	}

	void Update() {
		if(IsMoving()) {
			m_timer = Mathf.Max(0.0f, m_timer - Time.deltaTime);
			// With MoveTime 0.2 and a 0.05 s frame, the timer drops to 0.15 and the lerp runs at
			// 0.25; the frame that reaches zero snaps to the target.
			transform.position = IsMoving() ? Vector3.Lerp(m_fromPosition, m_toPosition, 1.0f - m_timer / MoveTime) : m_toPosition;
			transform.rotation = IsMoving() ? Quaternion.Slerp(m_fromRotation, m_toRotation, 1.0f - m_timer / MoveTime) : m_toRotation;
		}
	}
}
