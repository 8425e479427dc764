/*
 * Staircase that reflects its lock state in the Animator's "IsOpen" bool and moves its box
 * collider between a locked and an unlocked centre.
 */
using UnityEngine;

public class AnimatedStaircase : Staircase  {

	private Animator m_animator;
	private int m_keyId;

	public Vector3 ColliderOffsetLocked;
	public Vector3 ColliderOffsetUnlocked;

	protected void Start() {
		base.Start();
		// The hash and animator must be set before SetState, because the override uses both.
		m_keyId = Animator.StringToHash("IsOpen");
		
		m_animator = GetComponentInChildren<Animator>();
		SetState(Locked);
	}

	protected override void SetState(bool locked) {
		base.SetState(locked);
		m_animator.SetBool(m_keyId, !Locked);
		if(Locked) {
			// Assumes the collider is a BoxCollider.
			BoxCollider col = collider as BoxCollider;
			col.center = ColliderOffsetLocked;
		}
		else {
			BoxCollider col = collider as BoxCollider;
			col.center = ColliderOffsetUnlocked;
		}
	}
}
