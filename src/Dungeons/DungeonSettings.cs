/*
 * Defines serializable data holders for dungeon generation settings: maze shape, room counts and
 * sizes, archway and hallway door chances, map size ranges, floor and tower counts, a boss floor
 * option, and per-floor exit settings. The classes hold data only and have no logic.
 */
using System;
using DungeonGenerator;

/// <summary>
/// Room limits, held by DungeonGenerationSettings in its rooms field.
/// </summary>
[Serializable]
public class DungeonRoomGeneration
{
    public int minRooms;
    public int maxRooms;
    public int minSize;
    public int maxSize;
    public float squareness;
}

[Serializable]
public class DungeonGenerationSettings
{
    public float twistiness;
    public int sparseness;
    public float loopiness;
    public DungeonRoomGeneration rooms;
    public float archwayPercent;
    public float hallwayDoorPercent;

    public int minWidth;
    public int maxWidth;
    public int minHeight;
    public int maxHeight;

    public int floors;
    public int maxFloors;

    public int towers;
    public int maxTowers;

    public bool bossFloor;
    public SpecialCellType bossType;
    public bool floorsGoDown;
}

/// <summary>
/// Settings applied to a single floor: the exit, the entrance and a base trigger id.
/// </summary>
[Serializable]
public class DungeonFloorSettings
{
    public bool singleExit;
    public bool entranceIsDoor;
    public int baseTriggerId;
}
