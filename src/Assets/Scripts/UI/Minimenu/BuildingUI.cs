/*
 * Makes a clickable building in the town view forward clicks to the nearest TownUI, found once in
 * Start by searching up the transform hierarchy.
 */
using UnityEngine;

public class BuildingUI : MonoBehaviour
{
    public Building Building;
    private TownUI m_townUI;
	// Use this for initialization
	void Start ()
    {
        
        // The search starts on this object itself and keeps climbing parents until a TownUI is
        // found.
        Transform t = transform;
        do
        {
            m_townUI = t.GetComponent<TownUI>();
            t = t.parent;
        }
        while (m_townUI == null);
	}

    void OnMouseUpAsButton()
    {
        m_townUI.BuildingSelected(Building);
    }
}
