/*
 * Base class for skills, stored as ScriptableObject assets. CanExecute and CanTarget gate use, and
 * PreExecute charges MpCost. The base Execute only posts the optional message, and subclasses call
 * it before adding their effects. SpawnAction places and registers visual battle actions,
 * SelectTargets re-chooses targets from targeting flags, and GetSkills and GetTraits cache assets
 * loaded from Resources.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class Skill : ScriptableObject
{
	public int Level = -1;
	public SkillResponse Response = SkillResponse.Flash;
	/// <summary>
	/// Defaults to the asset's object name; UseItemSkill overrides it with the item name.
	/// </summary>
	public virtual string Name { get { return name; } }
	public bool IsLearnable;
	public int MpCost;
	public SkillType Type = SkillType.CombatAndAdventure;
	public SkillTargetingMode Targeting;
	public string Description;
	public virtual bool CanExecute(Creature executor) {
		// Use with no caster is always allowed; otherwise the caster needs at least MpCost MP.
		if(null == executor) return true;
		return (executor.Stats.MP >= MpCost);
	}

	public virtual bool CanTarget(Creature target) {
		return (target.Status == CreatureStatus.Alive);
	}
	
	public virtual void PreExecute(BattleManager manager, int skillLevel,
                               	   Creature executor, List<Creature> targets)
	{
		// No MP is charged when there is no caster.
		if(null != executor) {
			executor.Stats.MP -= MpCost;
		}
	}
	
	public bool Silent;
	public string Message;
	public int MessageDelay = -100;
	public Color MessageColor = Color.white;
	public virtual void Execute(BattleManager manager, int skillLevel,
                               	Creature executor, List<Creature> targets)
	{
		if(string.Empty != Message)
		{
			// Replaces the {Character} placeholder with the executor's name.
			string msg = Message.Replace("{Character}", executor.Name);
			
			// Outside a battle the message is logged at once; in battle it is queued as an event
			// with MessageDelay, which defaults to -100.
			if(null == manager)
			{
				MessageLog.AddMessage(msg, MessageColor);
			}
			else
			{
				manager.AddEvent(new BattleEventMessage(executor, msg, MessageColor), MessageDelay);
			}
		}
	}

	/// <summary>
	/// Creates the effect prefab, places it for the target, then initializes its BattleAction with
	/// the manager and a one-creature target list and hands it to the manager. Outside a battle it
	/// only warns.
	/// </summary>
	protected void SpawnAction(BattleManager manager, Creature executor, Transform effect, Creature target)
	{
		if(null == manager)
		{
			Debug.LogWarning("Action " + effect.gameObject.name + " used outside battle");
			return;
		}

		// The prefab must carry a BattleAction component to be read here.
		BattleActionTarget target_type = effect.GetComponent<BattleAction>().ActionTarget;

		// If the target is a party member ignore the action
		if(BattleActionTarget.TargetOnly == target_type || BattleActionTarget.TargetGroundOnly == target_type)
		{
			if(!(target is Monster))
			{
				return;
			}
		}

		Transform trans = Dungeon.Instance.GetActivePlayer();
		Vector3 offset;
		bool sameSpot = true;

		Quaternion rot = trans.rotation;

		// Screen effects and effects on party members go in front of the active player's view at
		// camera height, as an absolute position.
		bool screenAnim = BattleActionTarget.Screen == target_type || target is Character;

		if(BattleActionTarget.Screen == target_type)
		{
			offset = trans.position + trans.forward * 0.3f;
			offset.y = (Camera.main.transform.position).y;
		}
		else if(target is Character)
		{
			offset = trans.position + trans.forward * 0.3f;
			offset.y = Camera.main.transform.position.y;
		}
		else
		{
			// Monster targets are switched to TargetGround. The effect therefore sits at the
			// target's first child with y zeroed, and the 0.1 step back below does not apply.
			target_type = BattleActionTarget.TargetGround;
			offset = target.Object.transform.GetChild(0).position;

			if(!(BattleActionTarget.TargetGround == target_type || BattleActionTarget.TargetGroundOnly == target_type)) {
			    offset -= trans.forward * 0.1f;
			}
		}
		
		if(sameSpot)
		{
			Transform action = GameObject.Instantiate(effect) as Transform;
			
			if(BattleActionTarget.TargetGround == target_type || BattleActionTarget.TargetGroundOnly == target_type)
			{
				offset.y = 0;
			}
			
			if(screenAnim)
			{
				action.position = offset;
			}
			else
			{
				// Effects on monsters keep their prefab offset, with the target position added to
				// it.
				action.position += offset;
			}
			action.rotation = rot;
			
			BattleAction act = action.gameObject.GetComponent<BattleAction>();
			
			if(null == act)
			{
				Debug.LogError("Battle: Invalid Action " + ToString());
			}
			else
			{
				act.Manager = manager;
				
				List<Creature> targets = new List<Creature>();
				targets.Add(target);
				act.Initialize(executor, targets);

				manager.AddAction(act.gameObject);
			}
		}
	}

	/// <summary>
	/// Builds a fresh target list from the targeting flags, drawing from allTargets or the
	/// executor's party.
	/// </summary>
	protected List<Creature> SelectTargets(BattleManager manager, Creature executor,
                                           SkillTargetingMode targeting, List<Creature> allTargets)
	{
		List<Creature> targets = new List<Creature>();
		
		// Self and Friend both resolve to the executor alone.
		if(targeting == SkillTargetingMode.Self || targeting == SkillTargetingMode.Friend)
		{
			targets.Add(executor);
		}
		else if((targeting & SkillTargetingMode.All) == SkillTargetingMode.All)
		{
			foreach(Creature c in allTargets)
			{
				if((targeting & SkillTargetingMode.Enemy) == SkillTargetingMode.Enemy)
				{
					if(c.Party != executor.Party)
					{
						targets.Add(c);
					}
				}
				else if(c.Party == executor.Party)
				{
					targets.Add(c);
				}
			}
		}
		else if((targeting & SkillTargetingMode.Random) == SkillTargetingMode.Random)
		{
			if((targeting & SkillTargetingMode.Enemy) == SkillTargetingMode.Enemy)
			{
				IEnumerable<Creature> enemies = allTargets.Where(c => c.Party != executor.Party);
				targets.Add(enemies.FromArray());
			}
			else
			{
				targets.Add(executor.Party.LivingMembers.FromArray());
			}
		}
		else // Unimplemented
		{
			// Any other mode falls back to the manager's default target for the executor.
			targets.Add(manager.SelectDefaultTarget(executor));
		}

		return targets;
	}

	public static Skill[] GetSkills() {
		// Loads from the Skills resource path on the first call and returns the same array
		// afterwards.
		if(s_skills == null) {
			s_skills = Array.ConvertAll(
				Resources.LoadAll("Skills", typeof(Skill)), o => (Skill)o);
		}
		return s_skills;
	}
	
	private static Skill[] s_skills = null;
	
	// Cache the results of querying the trait types
	public static Skill[] GetTraits() {
		// Loads from the Skills/Traits resource path once and reuses the result.
		if(s_traits == null) {
			s_traits = Array.ConvertAll(
				Resources.LoadAll("Skills/Traits", typeof(Skill)), o => (Skill)o);
		}
		return s_traits;
	}

	private static Skill[] s_traits = null;
}
