using System;
using UnityEngine;

public class GameMenuUI : UIDialog
{
    public Action OnLoad;

    const int NumSlots = 3;

    void OnGUI()
    {
        GameUI.Setup();

        float rowHeight = GameUI.ButtonHeight + GameUI.ButtonSpacing;
        Rect r = GameUI.CenterRect(208, rowHeight * (NumSlots + 1) + GameUI.ButtonSpacing);

        GUI.Box(r, string.Empty);

        for (int slot = 1; slot <= NumSlots; ++slot)
        {
            float y = r.y + GameUI.ButtonSpacing + rowHeight * (slot - 1);
            string info = SaveLoadXml.GetSaveGameInfo(slot);

            GameUI.Label(new Rect(r.x + rowHeight * 2 + GameUI.ButtonSpacing, y + 8, 120, 20), info);

            if (GameUI.Button(r.x + GameUI.ButtonSpacing, y, GameUI.IconTypes.Save))
            {
                SaveLoadXml.SaveGame(slot);
            }
            else if (GameUI.Button(r.x + GameUI.ButtonSpacing + rowHeight, y, GameUI.IconTypes.Load, info != string.Empty))
            {
                SaveLoadXml.LoadGame(slot);
                // Loaded from inside a dungeon into the world: the dungeon left behind goes, as on its exit.
                if (Game.CurrentMode != GameMode.Adventure)
                    Dungeon.Instance.DestroyDungeon();
                if (OnLoad != null)
                    OnLoad();
                Destroy(gameObject);
                return;
            }
        }

        // Buttons on the left half only: in a dungeon the party panel's buttons stay live right of x 200.
        if (GameUI.Button(r.x + GameUI.ButtonSpacing, r.yMax - rowHeight, GameUI.IconTypes.Cancel))
        {
            if (OnDone != null)
                OnDone();
            Destroy(gameObject);
        }
    }
}
