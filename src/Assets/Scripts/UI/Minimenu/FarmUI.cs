/*
 * Info dialog for a building: draws the building type name and a description supplied by the
 * GetDescription callback, then lets OnGuiCallback draw further controls and close the dialog by
 * returning true.
 */
using System;
using UnityEngine;

public class FarmUI : BuildingDialogUI
{
    public Func<string> GetDescription;
    public Rect InfoRect;

    void OnGUI()
    {
        GameUI.Setup();
        GUI.Box(InfoRect, string.Empty);
        GameUI.Label(new Rect(InfoRect.x + 4, InfoRect.y + 4, InfoRect.width - 8, 20), Building.Type.Name);
        Rect desc = new Rect(InfoRect.x + 2, InfoRect.y + 22, InfoRect.width - 4, InfoRect.height - 24);
        GUI.TextArea(desc, GetDescription());
        
		// Returning true from the callback closes the dialog: OnDone is notified, then the object
		// is destroyed.
		if(null != OnGuiCallback)
            if(OnGuiCallback())
            {
                if (null != OnDone)
                    OnDone();
                Destroy(gameObject);
            }
    }
}
