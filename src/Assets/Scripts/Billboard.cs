/*
 * Turns the object toward each rendering camera, keeping its starting local rotation as an offset.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
	public Quaternion BaseRotation;

	void Awake()
	{
		BaseRotation = transform.localRotation;
	}

	void OnWillRenderObject()
	{
		Camera cam = Camera.current;
		transform.rotation = cam.transform.rotation * BaseRotation;
	}
}
