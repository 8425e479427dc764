/// <summary>
/// Where a battle action aims: a target, the ground at a target, or the screen, plus two Only
/// variants.
/// </summary>
public enum BattleActionTarget
{
	Target,
	TargetGround,
	Screen,
	TargetOnly,
	TargetGroundOnly,
}
