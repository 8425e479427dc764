/*
 * Clickable door that toggles between open and closed when clicked from the tile in front of it;
 * each toggle uses the player's action. Opening raises the box collider's centre and gives child
 * renderers OpenMaterial, and closing reverses both. IsOpen is saved after the base fields and
 * applied in Start.
 */
using System.Xml;
using UnityEngine;

public class Door : ClickableObject
{
    public Material ClosedMaterial;
    public Material OpenMaterial;
    public bool IsOpen = false;
	
	// Use this for initialization
    void Start()
    {
        if (IsOpen)
            OpenDoor();
        else
            CloseDoor();
    }

    /// <summary>
    /// Both the field and the visuals are updated here, so the collider and materials always follow
    /// IsOpen.
    /// </summary>
    void SetDoor(bool state)
    {
        IsOpen = state;
        if (IsOpen)
            OpenDoor();
        else
            CloseDoor();
    }

    void OpenDoor()
    {
        // A BoxCollider must be on this object, because the centre is changed through that type.
        BoxCollider c = collider as BoxCollider;
        // When open, the collider centre sits at y=0.8; when closed, CloseDoor puts it back at 0.
        c.center = new Vector3(c.center.x, 0.8f, c.center.z);
        MeshRenderer[] r = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var m in r)
            m.material = OpenMaterial;
    }

    void CloseDoor()
    {
        BoxCollider c = collider as BoxCollider;
        c.center = new Vector3(c.center.x, 0.0f, c.center.z);
        MeshRenderer[] r = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var m in r)
            m.material = ClosedMaterial;
    }

    void OnMouseUpAsButton()
    {
        if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            // The player must face the door from the next tile. The point half a unit ahead of the
            // player must be within 0.1 of the door's ground position.
            Vector3 door = player.position + player.forward * 0.5f;
            if (Vector3.Distance(door, new Vector3(transform.position.x, 0, transform.position.z)) < 0.1f)
            {
                Debug.Log("Door Opened " + transform.position);
                SetDoor(!IsOpen);
                // The turn is used only when the door actually toggled, not when it was too far
                // away.
                m_turnManager.UserActed();
                MessageLog.AddMessage("Door " + (IsOpen ? "Opened" : "Closed"));
            }
            else
            {
                Debug.Log("Door too far to open " + transform.position);
            }
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        IsOpen = reader.Read<bool>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<bool>(IsOpen);
    }
}
