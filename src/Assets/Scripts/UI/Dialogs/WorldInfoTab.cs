/*
 * Fills the tab, inset by button spacing on every side, with the description of the world object
 * type that Start reads from the parent TabbedWorldUI.
 */
using UnityEngine;

public class WorldInfoTab : BuildingTab
{
    void Start()
    {
        TabbedWorldUI worldTab = this.transform.parent.GetComponent<TabbedWorldUI>();
        m_type = worldTab.WorldObjectType;
    }

    void OnGUI()
    {
        GameUI.Setup();

        GUI.TextArea(new Rect(TabRegion.x + GameUI.ButtonSpacing, TabRegion.y + GameUI.ButtonSpacing,
            TabRegion.width - GameUI.ButtonSpacing * 2, TabRegion.height - GameUI.ButtonSpacing * 2), m_type.Description);
    }

    WorldObjectType m_type;
}
