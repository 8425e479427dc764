using UnityEngine;

public class MapUI : MonoBehaviour
{
    public GridTransform PlayerTransform;
    public bool ShowMonsters;
}
