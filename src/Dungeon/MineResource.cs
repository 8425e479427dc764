/*
 * Mine resource kinds: gold, crystal and stone.
 */
using System;

[Serializable]
public enum MineResource
{
	Gold,
	Crystal,
	Stone,
}
