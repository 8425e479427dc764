/*
 * Keeps a persistent stack of open dialogs and switches input between that stack and the current
 * mode's own UI. ShowDialog disables the mode UI and the previous top dialog, then instantiates
 * the prefab and pushes it. When a dialog is destroyed, UIDialog.OnDestroy calls DestroyDialog,
 * which pops it and re-enables either the next dialog down or the mode UI. Scene objects named
 * AdventureManager, WorldUI and TownUI must exist for the matching mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIManager : MonoBehaviour
{
    public static UIManager Instance;

    public UIDialog GameMenu;
    public UIDialog QuestMenu;

    /// <summary>
    /// Returns the topmost dialog whose dialogEnabled flag is set. For example, with [A, B] and B's
    /// flag off, A is returned. It is null when no dialog qualifies.
    /// </summary>
    public static UIDialog CurrentDialog
    {
        get
        {
            if (Instance.Dialogs.Count() == 0)
                return null;

            int index = Instance.Dialogs.Count - 1;
            while (index >= 0 && !Instance.Dialogs[index].dialogEnabled)
                index--;

            return index >= 0 ? Instance.Dialogs[index] : null;
        }
    }

    /// <summary>
    /// Ordered bottom to top, so the last entry is the most recently shown dialog.
    /// </summary>
    public List<UIDialog> Dialogs;


    public static UIDialog ShowDialog( UIDialog dialogType)
    {
        // Let's disable the UI.

        switch (Game.CurrentMode)
        {
            case GameMode.Adventure:
                {
                    // Put the Turn manager into UI mode.
                    TurnManager tm = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
                    tm.Mode = TurnManager.TurnModes.InteractUI;
                } break;

            case GameMode.World:
                {
                    // Disable the world UI
                    WorldUI wui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
                    wui.enabled = false;
                } break;

            case GameMode.Town:
                {
                    // Disable the town UI
                    TownUI tui = GameObject.Find("TownUI").GetComponent<TownUI>();
                    tui.enabled = false;
                } break;

            default:
                Debug.LogError("Dialog change in mode " + Game.CurrentMode);
                break;
        }

        // The previous top dialog is disabled so that only the newest one runs.
        UIDialog curDialog = CurrentDialog;
        if (null != curDialog)
            curDialog.enabled = false;


        // The copy is parented under this persistent object, so it survives scene loads along with
        // the manager.
        UIDialog newDialog = Instantiate(dialogType) as UIDialog;
        newDialog.transform.parent = Instance.transform;
        newDialog.enabled = true;
        Instance.Dialogs.Add(newDialog);

        MessageLog.ClearMessages();

        return newDialog;
    }

    public static void DestroyDialog( UIDialog dialog )
    { 
        // The mode UI below is still restored even if the dialog was not in the stack.
        Instance.Dialogs.Remove(dialog);

        UIDialog curDialog = CurrentDialog;
        if (null != curDialog)
        {
            curDialog.enabled = true;

        }
        else
        {
            switch (Game.CurrentMode)
            {
                case GameMode.Adventure:
                    {
                        TurnManager tm = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
                        // Only the InteractUI mode is reverted, so a turn mode changed elsewhere
                        // while the dialog was open is kept.
                        if (tm.Mode == TurnManager.TurnModes.InteractUI)
                            tm.Mode = TurnManager.TurnModes.Adventure;
                    } break;
                case GameMode.World:
                    {
                        // Enable the world UI
                        WorldUI wui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
                        wui.enabled = true;
                    }
                    break;
                case GameMode.Town:
                    {
                        // Enable the town UI
                        TownUI tui = GameObject.Find("TownUI").GetComponent<TownUI>();
                        tui.enabled = true;
                    }
                    break;


                default: Debug.LogError("Dialog change in mode " + Game.CurrentMode); break;
            }
        }
    }

    void Awake()
    {
        // The first instance becomes the singleton and outlives scene loads, and later copies
        // destroy themselves.
        if (null == Instance)
        {
            Dialogs = new List<UIDialog>();
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }


    void Start()
    {
    }

    void Update()
    {

    }

    void OnGUI()
    {
        // In Town mode the world resources stay visible over any open dialog.
        if ( null != CurrentDialog  && Game.CurrentMode == GameMode.Town )
        {
            GameUI.Setup();
            GameUI.ShowWorldResources();
        }
    }


}
