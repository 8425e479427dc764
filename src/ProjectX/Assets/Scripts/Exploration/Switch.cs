/*
 * Lever that toggles when clicked by the active player from within its distance band. Each toggle
 * animates it, plays a sound, uses the turn, and broadcasts SwitchToggled with itself through the
 * dungeon, so doors and ladders with the same TriggerId react. State, direction, TriggerId and
 * local rotation are saved after the base fields.
 */
using UnityEngine;
using System.Xml;

public class Switch : ClickableObject
{

    public bool State = false;
    /// <summary>
    /// Linked doors and staircases compare their own TriggerId against this value.
    /// </summary>
    public int TriggerId = 0;

    public DungeonGenerator.Direction Dir;
    public float InteractDistanceMin = 0.0f;
    /// <summary>
    /// The upper bound is inclusive and the lower bound exclusive. With the default minimum of 0,
    /// standing at exactly zero distance does not count.
    /// </summary>
    public float InteractDistanceMax;
    public AudioClip SoundSwitch;

    Animator m_animator;
    int m_keyId;


	// Use this for initialization
	void Start () {
        m_keyId = Animator.StringToHash("IsOpen");
        m_animator = GetComponentInChildren<Animator>();
        // Start calls SetState rather than ToggleSwitch, so setup plays no sound and notifies no
        // listeners.
        SetState(State);
	}

    void ToggleSwitch()
    {
        SetState(!State);
        audio.PlayOneShot(SoundSwitch);
        Debug.Log("SWITCH : " + TriggerId);
        // DontRequireReceiver lets objects without a SwitchToggled method ignore the message;
        // receivers filter by TriggerId themselves.
        FindDungeon().BroadcastMessage("SwitchToggled", this, SendMessageOptions.DontRequireReceiver);
    }

    void SetState(bool state)
    {
        State = state;
        m_animator.SetBool(m_keyId, state);
    }

    void OnMouseUpAsButton()
    {
        if (m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            Vector3 person = player.position;
            float distance = Vector3.Distance(person, new Vector3(transform.position.x, 0, transform.position.z));
            Debug.Log("Distance " + distance);
            if (distance <= InteractDistanceMax && distance > InteractDistanceMin)
            {
                ToggleSwitch();
                m_turnManager.UserActed();
            }
            else
            {
                Debug.Log(this + " too far to open " + transform.position);
            }
        }
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        State = reader.Read<bool>();
        Dir = reader.Read<DungeonGenerator.Direction>();
        TriggerId = reader.Read<int>();
        // Local rotation is restored last, in the same order WriteXml writes it.
        transform.localRotation = reader.Read<Quaternion>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<bool>(State);
        writer.Write<DungeonGenerator.Direction>(Dir);
        writer.Write<int>(TriggerId);
        writer.Write<Quaternion>(transform.localRotation);
    }
}
