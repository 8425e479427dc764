using System;
using UnityEngine;

public class CameraTransitionManager : MonoBehaviour
{
	public void TransitionTo(Transform target)
	{
		throw new NotImplementedException();
	}
}
