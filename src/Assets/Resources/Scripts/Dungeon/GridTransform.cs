/*
 * Component that gives an object a cell position and one of four facings. Reset takes both from
 * the Unity transform on Awake, world x and z becoming grid X and Y. Static helpers convert a
 * facing to a rotation, a rotation to a facing and a facing to a unit step. Position and Direction
 * are written to XML after the base class fields and read back in the same order.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;

public class GridTransform : SerializableDungeonComponent
{
	public Point Position;
	public GridDirection Direction;

	public bool InteractiveOnlyCollision;
	public bool MonsterCannotEnter;

	/// <summary>
	/// Reading yields an exact 90-degree yaw; writing snaps any rotation to the nearest of the four
	/// facings.
	/// </summary>
	public Quaternion Rotation {
		get {
			return DirectionToQuaternion(Direction);
		}
		set {
			Direction = QuaternionToDirection(value);
		}
	}

	public static Quaternion DirectionToQuaternion(GridDirection dir) {
		switch(dir) {
		default:
		case GridDirection.North:
			return Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
		case GridDirection.East:
			return Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f));
		case GridDirection.South:
			return Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
		case GridDirection.West:
			return Quaternion.Euler(new Vector3(0.0f, 270.0f, 0.0f));
		}
	}

	/// <summary>
	/// The rotated forward vector is compared with world forward. A dot product above 0.5 (within
	/// 60 degrees) means North, below -0.5 means South, and the sign against world right splits the
	/// rest. Example: a 45-degree yaw gives about 0.707, so North; a 90-degree yaw gives 0 and then
	/// a dot of 1 with right, so East.
	/// </summary>
	public static GridDirection QuaternionToDirection(Quaternion q) {
		Vector3 direction = q * Vector3.forward;
		float innerNorth = Vector3.Dot(direction, Vector3.forward);
		if(innerNorth > 0.5f) {
			return GridDirection.North;
		}
		if(innerNorth < -0.5f) {
			return GridDirection.South;
		}
		float innerEast = Vector3.Dot(direction, Vector3.right);
		if(innerEast > 0.0f) {
			return GridDirection.East;
		}
		else {
			return GridDirection.West;
		}
	}

	/// <summary>
	/// North is +Y, which Reset maps to world +z. Unknown values fall back to East.
	/// </summary>
	public static Point DirectionToPoint(GridDirection dir) {
		switch(dir) {
		default:
		case GridDirection.East:
			return new Point(1, 0);
		case GridDirection.West:
			return new Point(-1, 0);
		case GridDirection.South:
			return new Point(0, -1);
		case GridDirection.North:
			return new Point(0, 1);
		}
	}

	/// <summary>
	/// The int casts truncate toward zero, so x = 2.7 gives 2 and x = -0.5 gives 0.
	/// </summary>
	public void Reset() {
		Position.X = (int)transform.position.x;
		Position.Y = (int)transform.position.z;
		Direction = QuaternionToDirection(transform.rotation);
	}

	void Awake() {
		Reset();
	}

	public override void ReadXml(XmlReader reader) {
		base.ReadXml(reader);
		Position = reader.Read<Point>();
		Direction = reader.Read<GridDirection>();
	}

	public override void WriteXml(XmlWriter writer) {
		base.WriteXml(writer);
		writer.Write(Position);
		writer.Write(Direction);
	}


}
