/*
 * Moves the object around its starting local position by adding two sine waves on each axis, each
 * wave with its own magnitude, per-axis rate and phase.
 */
using UnityEngine;

public class Bounce : MonoBehaviour
{
	public Vector3 Magnitude;
	public Vector3 Magnitude2;
	public Vector3 Velocity;
	public Vector3 Rate;
	public Vector3 Rate2;
	public float Phase;
	public float Phase2;

	Vector3 InitialPosition;
	float m_noise;
	void Start()
	{
		InitialPosition = transform.localPosition;
		// A random offset for each instance, added to every sine's argument, so copies with equal
		// settings do not move in step.
		m_noise = Random.value;
	}

	void Update()
	{
		Vector3 unitMagnitude = new Vector3 (Mathf.Sin (m_noise + Time.time * Rate.x + Phase), Mathf.Sin (m_noise + Time.time * Rate.y + Phase), Mathf.Sin (m_noise + Time.time * Rate.z + Phase));
		Vector3 unitMagnitude2 = new Vector3 (Mathf.Sin (m_noise + Time.time * Rate2.x + Phase2), Mathf.Sin (m_noise + Time.time * Rate2.y + Phase2), Mathf.Sin (m_noise + Time.time * Rate2.z + Phase2));
		// Each axis is Magnitude times the first wave plus Magnitude2 times the second, so it
		// stays within ±(|Magnitude|+|Magnitude2|).
		Vector3 mag = new Vector3 (Magnitude.x * unitMagnitude.x + Magnitude2.x * unitMagnitude2.x,
		                           Magnitude.y * unitMagnitude.y + Magnitude2.y * unitMagnitude2.y,
		                           Magnitude.z * unitMagnitude.z + Magnitude2.z * unitMagnitude2.z);
		transform.localPosition = InitialPosition + mag;
	}
}
