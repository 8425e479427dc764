/*
 * Town type: its base terrain, building lot positions and town hall type.
 */
using UnityEngine;

public class WorldTownType : WorldObjectType
{
    public TerrainType BaseTerrain;
    public Vector2[] LotPositions;
    public BuildingType TownHall;
}
