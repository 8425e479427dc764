/*
 * A treasure pile whose contents are rolled when it is built. The two-argument constructor draws
 * an entry from the type's contents. If that entry carries gold, the entry is replaced by gold
 * scaled to the distance from the first town, with an even chance of an item. The quality
 * constructor, used by quests, scales both gold and item from the quality it is given. The
 * treasure triggers automatically when a party arrives. Choosing "Ok" in its dialog adds the
 * contents to the world's resources and inventory, records the find and removes the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public class TreasureWorldObject : WorldObject
{
    private bool m_interacting = false;
    private TownResources m_contents;
    private List<Item> m_items;

    public TreasureWorldObject() { }
    public TreasureWorldObject(WorldObjectType type, Point pos)
        : base(type, pos)
    {
        WorldTreasureType wtt = Type as WorldTreasureType;
        // A drawn entry with non-zero gold is replaced below by a gold-only amount, which drops
        // any other resources in the entry.
        m_contents = wtt.Contents.FromArray();

        m_items = new List<Item>();

        if (m_contents.Gold != 0)
        {
            // scale with distance
            float dist = (Game.World.Towns.First().Position.ToVector2() - pos.ToVector2()).magnitude;
            // At distance 10, level is 1 + 2 = 3, so the amount is 600 and the total is 300 to
            // 899. The item roll gives item level 1 and scale 1.12.
            int level = 1 + (int)(dist / 4.0f);
            int amount = level * 200;
            int total = Random.Range(amount / 2, amount * 3 / 2);
            m_contents = new TownResources() { Gold = total };
            if (Random.value < 0.5f)
            {
                float scale = 1 + ((float)level / 25.0f);
                Item item = ItemGenerator.GenerateRandomItem(level / 2, scale);
                m_items.Add(item);
            }
        }
    }

    // overload for quests -- quest is providing level info
    public TreasureWorldObject(WorldObjectType type, Point pos, int quality)
        : base(type, pos)
    {
        m_items = new List<Item>();

        // Quality 3 gives 300 to 899 gold. Quality 0 never yields an item.
        int amount = quality * 200;
        int total = Random.Range(amount / 2, amount * 3 / 2);
        m_contents = new TownResources() { Gold = total };
        if (quality > 0 && Random.value < 0.5f)
        {
            float scale = 1 + ((float)quality / 5.0f);
            Item item = ItemGenerator.GenerateRandomItem(quality / 2, scale);
            m_items.Add(item);
        }
    }

    public override string Description
    {
        get
        {
            // Only items, Crystal and Gold are checked for emptiness.
            if (m_items.Count == 0 && m_contents.Crystal == 0 && m_contents.Gold == 0)
            {
                return "Empty!";
            }
            return base.Description + "\n\n" + GameUIEx.GetTreasureDescription(m_contents, m_items, 0);
        }
    }

    public override bool WantInteraction(WorldParty party)
    {
        return party != null;
    }

    public override void BeginInteraction(WorldParty party)
    {
        base.BeginInteraction(party);

        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        WorldObjectUI wui = UIManager.ShowDialog(ui.WorldObjectUI) as WorldObjectUI;
        wui.WorldObject = this;
        wui.OnChoice = (result) =>
        {
            // Only "Ok" collects the contents; any other result leaves the treasure in place.
            if ("Ok" == result)
            {
                m_interacting = false;
                Game.World.Resources += m_contents;
                Game.Inventory.AddRange(m_items);
                Game.TreasureFound();
                Game.World.RemoveObject(this);
            }
        };

        m_interacting = true;

    }

    public override bool Interact()
    {
        WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
        ui.enabled = !m_interacting;

        return !m_interacting;
    }

    public override bool AutoInteraction(WorldParty party)
    {
        return true;
    }

    /// <summary>
    /// Fields are read in the same order that WriteXml writes them.
    /// </summary>
    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        m_contents = reader.Read<TownResources>();
		var items = reader.Read<List<string>>();
        m_items = items.ConvertAll(item => ItemGenerator.DeserializeItem(item));
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<TownResources>(m_contents);
		var items = m_items.ConvertAll(item => ItemGenerator.SerializeItem(item));
		writer.Write<List<string>>(items);
    }
}
