/*
 * Each frame takes the target's rotation and sits at its position plus Offset turned by that
 * rotation; TransitionTo snaps there at once.
 */
using UnityEngine;

public class CameraTransitionManager : MonoBehaviour
{
	public Vector3 Offset = new Vector3(0.0f, 0.5f, -0.45f);

	private Transform m_target;

	void Start()
	{
		TransitionTo(Dungeon.Instance.GetActivePlayer());
	}

	public void TransitionTo(Transform target)
	{
		m_target = target;
		Update();
	}

	void Update()
	{
		if (m_target)
		{
			transform.rotation = m_target.rotation;
			transform.position = m_target.position + m_target.rotation * Offset;
		}
	}
}
