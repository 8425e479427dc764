/*
 * Tracks a timed effect on a Creature: each Update counts a positive Duration down and fires
 * OnUpdate, then OnEnd once Duration is zero; negative durations never expire.
 */
using System;

public class Buff
{
	public string Skill;

	public int Duration;

	public bool CombatOnly;

	public Action<Buff, Creature> OnApply;

	public Action<Buff, Creature> OnUpdate;

	public Action<Buff, Creature> OnEnd;

	public bool IsActive => Duration != 0;

	public void Update(Creature target)
	{
		if (Duration > 0)
		{
			Duration--;
			if (OnUpdate != null)
			{
				OnUpdate(this, target);
			}
		}
		if (Duration == 0 && OnEnd != null)
		{
			OnEnd(this, target);
		}
	}
}
