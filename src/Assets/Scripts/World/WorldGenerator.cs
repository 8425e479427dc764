using System;
using System.Collections.Generic;

public static class WorldGenerator
{
    public static TileMap Generate2(WorldGeneratorSettings settings)
    {
        throw new NotImplementedException();
    }

    public static Point PlaceTown(TileMap terrain)
    {
        throw new NotImplementedException();
    }

    public static List<WorldInterestPoint> GenerateInterestPoints(GameWorldSize size, TileMap terrain, PathFinder pather, Point townPos, WorldObject[,] objectLayer)
    {
        throw new NotImplementedException();
    }
}
