/*
 * Attaches a Party to a game object so code such as the dungeon state output can reach it with
 * GetComponent.
 */
using UnityEngine;

public class PartyComponent : MonoBehaviour
{
	public Party Party { get; set; }
}
