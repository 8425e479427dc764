/*
 * Side flags for a battle place; Center is Left|Right, value 3, so it holds both sides.
 */
using System;

[Flags]
public enum BattlePosition
{
    None = 0,
    Left = 1 << 0,
    Right = 1 << 1,
    Center = Left | Right,
}
