/*
 * A trainer that reacts only to a party. Beginning an interaction disables the world UI and
 * creates the trainer UI from the type's prefab. It binds that UI's HUD to the party in Disable
 * mode. The HUD's OnDone clears the interaction flag, re-enables the world UI and destroys the
 * instance. Until then, Interact returns false.
 */
using UnityEngine;
using System.Xml;

public class TrainerWorldObject : WorldObject
{
    private bool m_interacting = false;

    public TrainerWorldObject() { }
    public TrainerWorldObject(WorldObjectType type, Point pos) : base(type, pos) { }

    private WorldTrainerType TrainerType { get { return Type as WorldTrainerType; } }

    public override bool WantInteraction(WorldParty party)
    {
        return party != null;
    }

    public override void BeginInteraction(WorldParty party)
    {
        base.BeginInteraction(party);

        if (party != null)
        {
            WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
            ui.enabled = false;

            // Each interaction creates its own instance, owned until OnDone destroys it.
            Transform trainer = Object.Instantiate(TrainerType.TrainerUI) as Transform;

            PlayerHud hud = trainer.GetComponent<PlayerHud>();
            hud.Party = party.Party;
            hud.Mode = PlayerHudMode.Disable;
            hud.OnDone = () =>
            {
                m_interacting = false;
                ui.enabled = true;
                Object.Destroy(trainer.gameObject);
            };

            TrainerUI trainerUI = trainer.GetComponent<TrainerUI>();
            trainerUI.TrainerType = TrainerType;
            trainerUI.WorldObject = this;

            m_interacting = true;
        }
    }

    public override bool Interact()
    {
        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        ui.enabled = !m_interacting;

        return !m_interacting;
    }


    /// <summary>
    /// Nothing beyond the base state is saved, so m_interacting always starts false after loading.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
    }
}
