/*
 * Dialog shown at the dungeon entrance offering to stay or leave. Choosing Leave passes this
 * object to MissionManager.ExitDungeon and destroys it; Stay clears Active, and OnPlayerExited
 * sets it again.
 */
using System;
using UnityEngine;

public class DungeonEntrance : AdventureDialog
{
	// Use this for initialization
    protected new void Start()
    {
        base.Start();

        // Disabling the behaviour stops Unity calling Update on it.
        enabled = false;

        Options = new string[] { "Stay", "Leave" };
        Title = "Dungeon Entrance";
        Text = "Do you wish to leave?";
    }

    protected override void Choice(string choice)
    {
        // This matches the literal option text set in Start, so renaming an option there must be
        // mirrored here.
        if (choice == "Leave")
        {
            MissionManager m = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            m.ExitDungeon(this);

            UnityEngine.Object.Destroy(gameObject);
        }
        else
            Active = false;
    }

    public override void OnPlayerExited(GameObject player)
    {
        Active = true;
    }
}
