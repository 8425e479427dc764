/*
 * Door that ends the dungeon visit. A click from the tile facing it sets Active, and OnGUI then
 * draws a Stay/Leave dialog; Leave calls MissionManager.ExitDungeon. The door's rotation is saved
 * after the base fields.
 */
using System.Xml;
using UnityEngine;

public class ExitDoor : InteractiveObject
{
	// Use this for initialization
    protected new void Start()
    {
        base.Start();
        Active = false;
        // The behaviour is left enabled, unlike in the base Start, because Unity only calls OnGUI
        // on enabled behaviours.
        enabled = true;
    }


    protected virtual void Choice(string choice)
    {
        if (choice == "Leave")
        {
            MissionManager m = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            m.ExitDungeon(this);
        }

        Active = false;
    }

    void OnMouseUpAsButton()
    {
        if (!Active && m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            // The door counts only if it lies half a unit ahead of the player. For example, a
            // player at (2,0,3) facing +z gives (2,0,3.5), which must be within 0.1 of the door's
            // ground position.
            Vector3 door = player.position + player.forward * 0.5f;
            if (Vector3.Distance(door, new Vector3(transform.position.x, 0, transform.position.z)) < 0.1f)
            {
                Active = true;
                m_turnManager.ForceInteraction(this);
            }
            else
            {
                Debug.Log("Door too far to open " + transform.position);
            }
        }
    }

    void OnGUI()
    {
        if (!Active)
            return;

        GameUI.Setup();

        string[] options = { "Stay", "Leave" };
        string title = "Dungeon Entrance";
        string text = "Do you wish to leave?";

        // A null result means nothing was picked in this GUI pass, so the dialog is drawn again on
        // the next pass.
        string option = GameUI.ShowDialog(title, text, options);
        if (option != null)
        {
            Choice(option);
            Active = false;
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // Rotation is read after the base fields, in the same order WriteXml writes them.
        transform.rotation = reader.Read<Quaternion>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write<Quaternion>(transform.rotation);
    }
}
