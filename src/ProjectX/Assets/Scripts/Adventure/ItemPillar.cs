/*
 * Pillar holding an Item. The dialog's Yes choice reports the artifact to MissionManager, shows
 * the item as a "Treasure!" reward, tells Game a treasure was found, and destroys the pillar. A
 * click from within 0.4 units opens the dialog. The item is saved as a serialized string after the
 * base fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class ItemPillar : AdventureDialog
{
    public Item Item;

	// Use this for initialization
    protected new void Start()
    {
        base.Start();

        // Active starts false, so OnMouseUpAsButton can set it and open the dialog.
        Active = false;
    }

    protected override void Choice(string choice)
    {
        if (choice == "Yes")
        {
            MissionManager m = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
            m.FoundArtifact();
            List<Item> drops = new List<Item>();
            // The reward list gets the result of ItemGenerator.Instantiate on Item, not the Item
            // field itself.
            drops.Add(ItemGenerator.Instantiate<Item>(Item));
            m_turnManager.ShowReward("Treasure!", null, drops, 0);
            Game.TreasureFound();
            UnityEngine.Object.DestroyObject(gameObject);
        }
        else
            Active = false;
    }

    void OnMouseUpAsButton()
    {
        if (!Active && m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused)
        {
            Transform player = Dungeon.Instance.GetActivePlayer();
            Vector3 person = player.position;
            // Distance is taken to the pillar's position with y set to 0; under 0.4 means the
            // player is at the pillar.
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

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);

        // The read order must match WriteXml: base fields first, then the item string.
        Item = ItemGenerator.DeserializeItem(reader.Read<string>());
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);

        writer.Write<string>(ItemGenerator.SerializeItem(Item));
    }
}
