/*
 * Animated door that can be linked to a Switch by TriggerId. SwitchToggled flips Locked and, for
 * RemoteSwitch doors, also opens or closes the door. Other doors open on a click from the tile in
 * front unless they are locked. IsOpen drives both the Animator's IsOpen bool and the collider
 * height.
 */
using System.Xml;
using UnityEngine;

public class MovingDoor : ClickableObject
{
    public bool IsOpen = false;
    /// <summary>
    /// When true, clicking never moves the door and only reports that a switch is needed.
    /// </summary>
    public bool RemoteSwitch = true;
    public bool Locked = false;
    /// <summary>
    /// Compared with Switch.TriggerId; the default -1 differs from a Switch's default of 0.
    /// </summary>
    public int TriggerId = -1;
    public AudioClip SoundOpen;
    public AudioClip SoundLocked;

    Animator m_animator;
    int m_keyId;


	// Use this for initialization
    void Start()
    {
        m_keyId = Animator.StringToHash("IsOpen");
        m_animator = GetComponentInChildren<Animator>();
        m_animator.SetBool(m_keyId, IsOpen);

        // SetDoor also sets the collider height to match the starting IsOpen.
        SetDoor(IsOpen);
    }

    void SetDoor(bool state)
    {
        IsOpen = state;
        m_animator.SetBool(m_keyId, IsOpen);
        if (IsOpen)
            OpenDoor();
        else
            CloseDoor();
    }

    void OpenDoor()
    {
        BoxCollider c = collider as BoxCollider;
        c.center = new Vector3(c.center.x, 0.8f, c.center.z);
    }

    void CloseDoor()
    {
        BoxCollider c = collider as BoxCollider;
        c.center = new Vector3(c.center.x, 0.0f, c.center.z);
    }

    /// <summary>
    /// Receives the message that Switch broadcasts through the whole dungeon. Every listener gets
    /// it, so the TriggerId check limits the reaction to linked switches.
    /// </summary>
    void SwitchToggled(object sender)
    {
        Switch s = sender as Switch;
        // Senders that are not a Switch become null and fail this test.
        if (s && s.TriggerId == TriggerId)
        {
            // Each matching toggle flips Locked, so two toggles bring it back to where it started.
            Locked = !Locked;

            if (RemoteSwitch)
                SetDoor(!IsOpen);
        }
    }

    void OnMouseUpAsButton()
    {
        if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            if (RemoteSwitch)
            {
                MessageLog.AddMessage("The door does not budge. Find the switch.");
                audio.PlayOneShot(SoundLocked);
            }
            else
            {
                Transform player = Dungeon.Instance.GetActivePlayer();
                Vector3 door = player.position + player.forward * 0.5f;

                // The same facing rule as Door: the point half a unit ahead of the player must be
                // within 0.1 of the door.
                if (Vector3.Distance(door, new Vector3(transform.position.x, 0, transform.position.z)) < 0.1f)
                {
                    if (Locked)
                    {
                        MessageLog.AddMessage("Door will not budge. You need a key.");
                        audio.PlayOneShot(SoundLocked);
                    }
                    else
                    {
                        Debug.Log("Door Opened " + transform.position);
                        SetDoor(!IsOpen);
                        audio.PlayOneShot(SoundOpen);
                        MessageLog.AddMessage("Door " + (IsOpen ? "Opened" : "Closed"));
                    }
                    // The turn is used both for an opened door and for a locked attempt, but not
                    // when the player is too far away.
                    m_turnManager.UserActed();
                }
                else
                {
                    Debug.Log("Door too far to open " + transform.position);
                }
            }
        }
    }


    /// <summary>
    /// The order must mirror WriteXml: IsOpen, Locked, RemoteSwitch, TriggerId.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        IsOpen = reader.Read<bool>();

        Locked = reader.Read<bool>();

        RemoteSwitch = reader.Read<bool>();

        TriggerId = reader.Read<int>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write<bool>(IsOpen);

        writer.Write<bool>(Locked);

        writer.Write<bool>(RemoteSwitch);

        writer.Write<int>(TriggerId);
    }
}
