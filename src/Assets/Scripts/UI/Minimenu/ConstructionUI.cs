/*
 * Dialog for choosing which building type to build on a lot. It cycles an index through
 * BuildingType.GetTypes(), skipping types that need more fame, are not constructable, are unique
 * and already present, or are unavailable in the town. Build passes the chosen type to
 * OnConstruct, then calls OnDone and destroys the dialog; the Ok button closes without building.
 */
using System;
using UnityEngine;

public class ConstructionUI : BuildingDialogUI
{
    public Action<BuildingType> OnConstruct;
    public int Lot;
    public Rect InfoRect;
    public Vector2 ResourcePosition;
    private int m_typeIndex = 0;

    public Town Town { get { return Building.GetTown(); } }

    private BuildingType CurrentType { get { return BuildingType.GetTypes()[m_typeIndex]; } }
    private bool IsConstructable(BuildingType bt)
    {
        // A type is offered only if all four checks pass.
        return Game.FameLv >= bt.FameLevel && bt.Constructable && !Town.UniqueAndExists(bt) && Town.IsAvailable(bt);
    }

    // Use this for initialization
    void Start()
    {
        m_typeIndex = 0;
        // The loop only ends once a constructable type is found.
        while (!IsConstructable(CurrentType))
        {
            m_typeIndex = (m_typeIndex + 1) % BuildingType.GetTypes().Length;
        }
    }

    void OnGUI()
    {
        GameUI.Setup();
        GUI.Box(InfoRect, string.Empty);
        GameUI.Label(new Rect(InfoRect.x + 4, InfoRect.y + 4, InfoRect.width - 8, 20), CurrentType.Name);
        Rect desc = new Rect(InfoRect.x + 2, InfoRect.y + 22, InfoRect.width - 4, InfoRect.height - 24);
        GUI.TextArea(desc, CurrentType.Description);

        GameUI.ShowWorldResources();
        // Shows the first entry of the type's Costs beside the player's world resources.
        GameUI.ShowWorldResources(CurrentType.Costs[0], ResourcePosition.x, ResourcePosition.y);

        // The else-if chain means at most one of left, right or build is handled per frame.
        if (GameUI.Button(InfoRect.x, InfoRect.yMax + GameUI.ButtonSpacing, GameUI.IconTypes.Left))
        {
            do
            {
                // Adding the length before the modulo wraps backwards without going negative: with
                // 5 types, index 0 becomes (0-1+5)%5 = 4.
                m_typeIndex = (m_typeIndex - 1 + BuildingType.GetTypes().Length) % BuildingType.GetTypes().Length;
            }
            while (!IsConstructable(CurrentType));
        }
        else if (GameUI.Button(InfoRect.xMax - GameUI.ButtonWidth, InfoRect.yMax + GameUI.ButtonSpacing, GameUI.IconTypes.Right))
        {
            do
            {
                m_typeIndex = (m_typeIndex + 1) % BuildingType.GetTypes().Length;
            }
            while (!IsConstructable(CurrentType));
        }
        else if (GameUI.Button(InfoRect.x + (InfoRect.width - GameUI.ButtonWidth) / 2, InfoRect.yMax + GameUI.ButtonSpacing, "Build", Town.CanConstruct(CurrentType)))
        {
            OnConstruct(CurrentType);
            if (null != OnDone) 
            	OnDone();
            Destroy(gameObject);
        }
        if (GameUI.Button(GameUI.ScreenWidth-GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight-GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Ok))
        {
			if(null != OnDone)
				OnDone();
            Destroy(gameObject);
        }
    }
}
