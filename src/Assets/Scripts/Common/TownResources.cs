using UnityEngine;

using System;

[System.Serializable]
public class TownResources {
	public int Gold;
	public int Crystal;

	/// <summary>
	/// Both fields must satisfy the test, so &gt;= and &lt;= are not opposites: {5,1} against {3,2}
	/// is false both ways.
	/// </summary>
	public static bool operator >= (TownResources l, TownResources r) {
		return (l.Gold >= r.Gold && l.Crystal >= r.Crystal);
	}

	public static bool operator <= (TownResources l, TownResources r) {
		return (l.Gold <= r.Gold && l.Crystal <= r.Crystal);
	}

	/// <summary>
	/// Subtraction is not clamped, so a field can go negative.
	/// </summary>
	public static TownResources operator - (TownResources l, TownResources r) {
		return new TownResources() {
			Gold = l.Gold - r.Gold,
			Crystal = l.Crystal - r.Crystal,
		};
	}

	public static TownResources operator + (TownResources l, TownResources r) {
		return new TownResources() {
			Gold = l.Gold + r.Gold,
			Crystal = l.Crystal + r.Crystal,
		};
	}
}
