/*
 * World event states, in value order: New, Handled, InProgress, Resolved.
 */
using System;

[Serializable]
public enum WorldEventState
{
	New,
	Handled,
	InProgress,
	Resolved,
}
