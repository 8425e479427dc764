/*
 * Building screen made of tabs. Start instantiates each TabTypes prefab as a disabled child and
 * selects the first, and only the current tab stays enabled. OnGUI draws a column of tab buttons
 * when there is more than one tab, plus an Ok button. It closes through CloseUI when Ok is pressed
 * or OnGuiCallback returns true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class TabbedWorldUI : MonoBehaviour
{
    public Action OnDone;
    public Func<bool> OnGuiCallback;

    public Party InteractingParty;
    public InteractiveWorldObject WorldObject;
    public WorldObjectType WorldObjectType;
    public List<BuildingTab> Tabs { get; set; }
    public List<BuildingTab> TabTypes;

    /// <summary>
    /// Stays -1 until Start selects a tab.
    /// </summary>
    private int m_currentTab = -1;

    public int CurrentTabIndex
    {
        get { return m_currentTab; }
        // Disables the previous tab before enabling the new one, so only one tab is active at a
        // time.
        set
        {
            if (m_currentTab != -1)
                Tabs[m_currentTab].enabled = false;

            m_currentTab = value;

            Tabs[m_currentTab].enabled = true;
        }
    }

    public BuildingTab CurrentTab
    {
        get { return m_currentTab == -1 ? null : Tabs[m_currentTab]; }
        set { CurrentTabIndex = Tabs.IndexOf(value); }
    }

    void Start()
    {
        Tabs = new List<BuildingTab>();

        foreach (BuildingTab tabType in TabTypes)
        {
            BuildingTab tab = Instantiate(tabType) as BuildingTab;
            tab.enabled = false;
            tab.transform.parent = transform;
            Tabs.Add(tab);

        }
        // Requires at least one entry in TabTypes.
        CurrentTabIndex = 0;

    }
    public void CloseUI()
    {
        if (OnDone != null)
        {
            OnDone();
        }

        Destroy(gameObject);
    }

    void OnGUI()
    {



        GameUI.Setup();

        if (Tabs.Count > 1)
        {
            float left = GameUI.ButtonSpacing;
            float top = GameUI.ButtonSpacing;
            foreach (BuildingTab tab in Tabs)
            {
                if (GameUI.Button(left, top, tab.Name, CurrentTab != tab))
                {
                    CurrentTab = tab;
                    // After a switch, the rest of this frame's GUI is skipped.
                    return;
                }
                top += (GameUI.ButtonHeight + GameUI.ButtonSpacing);
            }
        }

        // Placed in the bottom-right corner, one button spacing from each screen edge.
        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing,
            GameUI.IconTypes.Ok))
        {

            CloseUI();
        }

        if (OnGuiCallback != null && OnGuiCallback() == true)
        {
            CloseUI();
        }
    }
}
