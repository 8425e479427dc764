/*
 * Revives dead creatures. Called with a creature, CanExecute also needs the base MP check. Called
 * with null, it finds the party from the game mode and allows use only when an active member is
 * not alive. Execute sets each target's HP to PercentHealed percent of its base MaxHP and, inside
 * a battle, adds the target back to it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RaiseDeadSkill : Skill
{
	public int PercentHealed;
	
	public override bool CanExecute(Creature executor)
	{
		if(null == executor) // The entire party
		{
			Party p = null;
			if(Game.CurrentMode == GameMode.Adventure)
			{
				foreach(Transform tr in Dungeon.Instance.Players)
				{
					PlayerHud hud = tr.GetComponent<PlayerHud>();
					if(hud.enabled)
					{
						// If several HUDs are enabled, the last one in Players decides the party.
						p = hud.Party;
					}
				}
			}
			else if(Game.CurrentMode == GameMode.World)
			{
                WorldUI wui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
				if(wui.SelectedParty != null)
				{
					p = wui.SelectedParty.Party;
				}
			}
			if(null != p)
			{
				// Any status other than Alive counts here, while CanTarget accepts only Dead.
				return p.ActiveMembers.Any(c => c.Status != CreatureStatus.Alive);
			}
			else
			{
				return false;
			}
		}
		else
		{
		  	return base.CanExecute(executor) && executor.Party.ActiveMembers.Any(c => c.Status != CreatureStatus.Alive);
		}
	}
	
	public override bool CanTarget(Creature target)
	{
		return target.Status == CreatureStatus.Dead;
	}

	public override void Execute(BattleManager manager, int skillLevel, Creature executor, List<Creature> targets)
	{
		base.Execute(manager, skillLevel, executor, targets);

		foreach(Creature target in targets)
		{
			// Integer math: PercentHealed 30 and MaxHP 55 give 1650/100 = 16 HP.
			target.Stats.HP = (PercentHealed * target.BaseStats.MaxHP)/100;
			MessageLog.AddMessage(target.Name + " returns from the dead");

			if(null != manager)
			{
				// Characters are flagged as player creatures when they rejoin.
				manager.AddCreatureToBattle(target, target is Character);
			}
		}
	}
}
