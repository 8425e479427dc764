/*
 * Base kinds of world objects, from towns and dungeons to monsters and interactive objects.
 */
using System;

[Serializable]
public enum WorldObjectBaseType
{
    Default,
    Town,
    Dungeon,
    Mine,
    Treasure,
    Quest,
    TownProxy,
    Void,
    ThievesGuild,
    Trainer,
    Outpost,
    CrystalTower,
    Monster,
    Interactive,
}
