/*
 * Base class for building dialogs: on wake it finds the scene object named "TownUI" and caches its
 * TownUI component, and it carries the Building being shown plus an OnGuiCallback hook that
 * subclasses poll each frame.
 */
using System;
using UnityEngine;

public class BuildingDialogUI : UIDialog
{
    public TownUI TownUI { get; set; }
    public Func<bool> OnGuiCallback;
    public Building Building;

    void Awake()
    {
        TownUI = GameObject.Find("TownUI").GetComponent<TownUI>();
    }

    /// <summary>
    /// Empty hook that dialogs may override to refresh after their building is upgraded.
    /// </summary>
    public virtual void BuildingUpgraded() { }
}
