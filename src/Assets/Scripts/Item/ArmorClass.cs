/*
 * An empty asset type whose instances act as identities compared in the allowed-armor lists.
 */
using UnityEngine;

public class ArmorClass : ScriptableObject
{
}
