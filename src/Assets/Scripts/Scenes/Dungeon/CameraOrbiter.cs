/*
 * Each frame moves the camera around Target on a circle of radius Distance, at a height equal to
 * the larger dungeon side, facing Target; the angle in radians is time × Speed.
 */
using UnityEngine;

public class CameraOrbiter : MonoBehaviour
{
	public float Distance;
	public float Speed;
	public float Height;	
	public Vector3 Target;
	private float m_timer = 0.0f;
	
	private void Update()
	{
		Dungeon dungeon = GameObject.Find("Dungeon").GetComponent<Dungeon>();
		Height = Mathf.Max(dungeon.Width, dungeon.Height);

		transform.position = Target + new Vector3(Distance * Mathf.Sin(m_timer * Speed), Height, Distance * Mathf.Cos(m_timer * Speed));
		transform.LookAt(Target);
		m_timer += Time.deltaTime;
	}
}
