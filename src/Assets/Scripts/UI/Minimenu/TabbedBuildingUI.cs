/*
 * A building dialog that clones each tab prefab as a disabled child and keeps only the selected
 * tab enabled. It draws a column of tab buttons only when there is more than one tab. It closes
 * and reports OnDone when the inherited OnGuiCallback returns true.
 */
using System.Collections.Generic;
using UnityEngine;

public class TabbedBuildingUI : BuildingDialogUI
{
    public List<BuildingTab> TabTypes;

    private List<BuildingTab> m_tabs;
    private BuildingTab m_currentTab;

    void Start()
    {
        m_tabs = new List<BuildingTab>();
        foreach (BuildingTab tabType in TabTypes)
        {
            BuildingTab tab = Instantiate(tabType) as BuildingTab;
            tab.enabled = false;
            tab.transform.parent = transform;
            m_tabs.Add(tab);
        }
        // TabTypes needs at least one entry; the first tab starts active.
        SelectTab(m_tabs[0]);
    }

    void SelectTab(BuildingTab tab)
    {
        if (m_currentTab != null)
            m_currentTab.enabled = false;
        m_currentTab = tab;
        m_currentTab.enabled = true;
    }

    /// <summary>
    /// Goes to every tab, enabled or not, so hidden tabs also learn of the upgrade.
    /// </summary>
    public override void BuildingUpgraded()
    {
        foreach (BuildingTab tab in m_tabs)
            tab.BuildingUpgraded();
    }

    void OnGUI()
    {
        GameUI.Setup();

        if (m_tabs.Count > 1)
        {
            float top = GameUI.ButtonSpacing;
            foreach (BuildingTab tab in m_tabs)
            {
                // The current tab's button is drawn disabled.
                if (GameUI.Button(GameUI.ButtonSpacing, top, tab.Name, m_currentTab != tab))
                {
                    SelectTab(tab);
                    // Ends this GUI pass right after the switch; the callback runs on the next
                    // pass.
                    return;
                }
                top += GameUI.ButtonHeight + GameUI.ButtonSpacing;
            }
        }

        if (null != OnGuiCallback && OnGuiCallback())
        {
            if (null != OnDone)
                OnDone();
            Destroy(gameObject);
        }
    }
}
