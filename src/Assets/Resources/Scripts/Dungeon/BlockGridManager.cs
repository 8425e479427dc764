/*
 * Tracks the grid objects that register themselves, a width, and a flat visibility array sized by
 * Reset. It raises exit, enter and entered events around each move. Queries filter the registered
 * objects by position, by a single layer, or by a layer mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlockGridManager : MonoBehaviour
{
	public bool[] Visibility { get; set; }
	public int Width { get; private set; }

	public event Action<GridTransform, Point> OnEnter;
	public event Action<GridTransform, Point> OnEntered;
	public event Action<GridTransform, Point> OnExit;

	private List<GridTransform> m_objects = new List<GridTransform>();

	public void Reset(int width, int height) {
		Width = width;
		// Cell (x, y) maps to index y × width + x, the layout MapUI reads. A new array starts all
		// false, so Reset clears any explored cells.
		Visibility = new bool[width * height];
	}

	public void Register(GridTransform obj) {
		m_objects.Add(obj);
	}

	public void Unregister(GridTransform obj) {
		// Only the first matching entry is removed.
		m_objects.Remove(obj);
	}

	public void MoveTo(GridTransform obj, Point from, Point to) {
		if(OnExit != null) {
			// Exit fires while the object is still at from; the position changes before enter and
			// entered fire, so their handlers see the new position.
			OnExit(obj, from);
		}
		obj.Position = to;
		if(OnEnter != null) {
			OnEnter(obj, to);
		}
		if(OnEntered != null) {
			OnEntered(obj, to);
		}
	}

	public List<GameObject> FindObjects(Point pos) {
		return m_objects.Where(o => o.Position == pos).Select(o => o.gameObject).ToList();
	}

	public List<GameObject> FindObjects(Point pos, GameManager.Layers layer) {
		// This compares against a single layer number, unlike AllObjectInLayer, which takes a
		// bitmask.
		return m_objects.Where(o => o.Position == pos && o.gameObject.layer == (int)layer).Select(o => o.gameObject).ToList();
	}

	public List<GameObject> AllObjectInLayer(int layerMask) {
		// Bit n of layerMask selects layer n; a mask of 1 << 8 matches only objects on layer 8.
		return m_objects.Where(o => (layerMask & (1 << o.gameObject.layer)) != 0).Select(o => o.gameObject).ToList();
	}
}
