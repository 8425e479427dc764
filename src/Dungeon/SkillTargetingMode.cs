/*
 * Targeting flags; Self is zero, with no flag set, and the pairs add All or Random to a side; for
 * example, RandomEnemy = 2|8 = 10.
 */
using System;

[Serializable, Flags]
public enum SkillTargetingMode
{
    Self = 0,
    Friend = 1,
    Enemy = 2,
    All = 4,
    Random = 8,
    AllFriends = Friend | All,
    AllEnemies = Enemy | All,
    RandomFriend = Friend | Random,
    RandomEnemy = Enemy | Random,
}
