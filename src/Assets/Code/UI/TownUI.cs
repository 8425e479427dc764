using System;
using UnityEngine;

public class TownUI : MonoBehaviour
{
    public Vector3[] LotLocation;

    public Town Town { get; set; }

    public void BuildingSelected(Building building)
    {
        throw new NotImplementedException();
    }

    public bool UpgradeBuilding(Building building)
    {
        throw new NotImplementedException();
    }

    public void InstantiateBuilding(Building building, Vector3 location)
    {
        throw new NotImplementedException();
    }
}
