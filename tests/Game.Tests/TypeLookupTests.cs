/*
 * Checks the static name lookups for world object types and building types: a known name returns a
 * filled-in type, and an unknown name returns null.
 */
using Xunit;

public class TypeLookupTests
{
    [Fact]
    public void WorldObjectTypeFindsAKnownTypeByName()
    {
        // The `as` cast yields null if the found type is not a WorldTownType, so the NotNull
        // assertion below also checks the runtime type.
        var town = WorldObjectType.FindType("Town") as WorldTownType;

        Assert.NotNull(town);
        Assert.Equal("Town", town.Name);
        Assert.Equal(WorldObjectBaseType.Town, town.BaseType);
        Assert.Equal(7, town.LotPositions.Length);
        Assert.IsType<RecruitBuildingType>(town.TownHall);
        Assert.Equal("Crystal Hall", town.TownHall.Name);
    }

    [Fact]
    public void WorldObjectTypeReturnsNullForAnUnknownName()
    {
        Assert.Null(WorldObjectType.FindType("No Such Place"));
    }

    [Fact]
    public void BuildingTypeFindsAKnownTypeByName()
    {
        var lot = BuildingType.FindType("EmptyLot");

        Assert.NotNull(lot);
        Assert.Equal("EmptyLot", lot.Name);
        // Costs is read by index, so an EmptyLot needs at least one cost entry, and that first
        // entry must hold zero gold.
        Assert.Equal(0, lot.Costs[0].Gold);
        Assert.NotNull(lot.Maintainance);
        // The found type must also appear in GetTypes(), and a name lookup must also be able to
        // return the RecruitBuildingType subclass.
        Assert.Contains(lot, BuildingType.GetTypes());
        Assert.IsType<RecruitBuildingType>(BuildingType.FindType("Crystal Hall"));
    }

    [Fact]
    public void BuildingTypeReturnsNullForAnUnknownName()
    {
        Assert.Null(BuildingType.FindType("No Such Building"));
    }
}
