using System;
using UnityEngine;

public class BlockMoveController : MonoBehaviour
{
	public bool IsMoving() {
		throw new NotImplementedException();
	}

	public void MoveTo(GridDirection dir) {
		throw new NotImplementedException();
	}

	public void Turn(int rotation) {
		throw new NotImplementedException();
	}

	public void StopMoving() {
		throw new NotImplementedException();
	}

	public void ForceDirection(GridDirection dir) {
		throw new NotImplementedException();
	}

	public void ForceDirectionImmediate(GridDirection dir) {
		GridTransform grid = GetComponent<GridTransform>();
		grid.Direction = dir;
		transform.rotation = grid.Rotation;
	}
}
