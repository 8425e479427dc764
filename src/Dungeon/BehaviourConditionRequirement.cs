/// <summary>
/// Conditions a behaviour can require: always, health or magic thresholds, a battle stage, or
/// death.
/// </summary>
public enum BehaviourConditionRequirement
{
	Always,
	HealthFull,
	HealthThreeQuarters,
	HealthHalf,
	HealthQuarter,
	HealthLow,
	MagicFull,
	MagicHalf,
	MagicQuarter,
	MagicLow,
	BattleStage0,
	BattleStage1,
	BattleStage2,
	BattleStage3,
	Dead
}
