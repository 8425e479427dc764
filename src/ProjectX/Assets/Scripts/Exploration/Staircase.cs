/*
 * Ladder that moves the active party to Destination, which may be on another floor. A click from
 * within 0.4 units sets Active, and OnGUI draws a Stay/Climb dialog. Climb activates the target
 * floor, moves the party's GridTransform in the grid, then updates its world position. A Switch
 * with a matching TriggerId toggles Locked, and while locked, clicks only log a message.
 */
using System.Xml;
using UnityEngine;


public class Staircase : InteractiveObject
{
    public string Title;
    public Vector3 Destination;
    public bool Locked = false;
    public int TriggerId = -1;

    // Use this for initialization
    protected new void Start()
    {
        base.Start();
        Active = false;
        // The behaviour stays enabled after base.Start disabled it, because OnGUI only runs on
        // enabled behaviours.
        enabled = true;
    }

    protected virtual void SetState(bool locked)
    {
        Locked = locked;
    }

    /// <summary>
    /// Called through the Switch's dungeon-wide broadcast; only a switch with the same TriggerId
    /// flips the lock.
    /// </summary>
    void SwitchToggled(object sender)
    {
        Switch s = sender as Switch;
        if (s && s.TriggerId == TriggerId)
        {
            SetState(!Locked);
        }
    }

    protected virtual void Choice(string choice)
    {
        if (choice == "Climb")
        {
            GridTransform p = Dungeon.Instance.GetActivePlayer().GetComponent<GridTransform>();
            // Destination's x and z become the grid point: y is ignored and fractions are
            // truncated, so (3.7, 2, 5.2) becomes (3,5).
            Point destinationPoint = new Point((int)Destination.x, (int)Destination.z);

            int destinationFloor = Dungeon.Instance.GetTowerFloorIndex(destinationPoint);

            // The floor index is looked up from the destination point and activated before the
            // party is moved in the grid.
            Dungeon.Instance.ActivateFloor(destinationFloor);
            Debug.Log("Climb to " + Destination);
            m_grid.MoveTo(p, p.Position, destinationPoint);
            // the floors where parties stand stay active: the one left behind too while another party is there
            Dungeon.Instance.SetActiveFloors();

            // The world position is set last, with y fixed at 0, at Destination's x and z.
            p.transform.position = new Vector3(Destination.x, 0, Destination.z);
        }
        Active = false;
    }

    void OnMouseUpAsButton()
    {
        if (!Active && m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            if (Locked)
            {
                MessageLog.AddMessage("The ladder is disabled. Find the switch.");
            }
            else
            {
                Transform player = Dungeon.Instance.GetActivePlayer();
                Vector3 person = player.position;
                float d = Vector3.Distance(person, new Vector3(transform.position.x, 0, transform.position.z));
                Debug.Log("Distance " + d);
                if (d < 0.4f)
                {
                    Active = true;
                    m_turnManager.ForceInteraction(this);
                }
                else
                {
                    Debug.Log("Too far to act " + transform.position);
                }
            }
        }
    }

    void OnGUI()
    {
        if (!Active)
            return;

        GameUI.Setup();

        string[] options = { "Stay", "Climb" };
        string title = Title;
        string text = "Do you climb the ladder?";

        string option = GameUI.ShowDialog(title, text, options);
        if (option != null)
        {
            Choice(option);
            Active = false;
        }
    }

    /// <summary>
    /// Title is not serialized and keeps its scene or prefab value. The order must match WriteXml.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        Destination = reader.Read<Vector3>();

        Locked = reader.Read<bool>();

        TriggerId = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write<Vector3>(Destination);

        writer.Write<bool>(Locked);

        writer.Write<int>(TriggerId);
    }
}
