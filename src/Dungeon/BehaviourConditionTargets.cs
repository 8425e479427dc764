/// <summary>
/// Who a behaviour condition applies to: self, one or all allies, or one or all enemies.
/// </summary>
public enum BehaviourConditionTargets
{
	Self,
	Ally,
	AllAllies,
	Enemy,
	AllEnemies
}
