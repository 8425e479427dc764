/*
 * World event kinds: an alert, info, or a reward.
 */
using System;

[Serializable]
public enum WorldEventType
{
	Alert,
	Info,
	Reward,
}
