/*
 * Dialog that lists the fallen Characters it holds. Once a choice is made, it heals them, returns
 * them to the first town through DisassembleParty and removes itself from the dungeon. Characters
 * are written after the base dialog data, so ReadXml must read in WriteXml's order.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

public class Tombstone : AdventureDialog
{
    public List<Character> Characters;

    protected void Start()
    {
        base.Start();

        enabled = false;

        Text = "You have located your fallen comrads:\n";

        foreach (var character in Characters)
        {
            // Builds one name per line, so an empty Characters list leaves only the header and
            // footer.
            Text += character.Name + "\n";
        }

        Text += "\n\n";
        Text += "They are returned to town.\n";
    }

    protected override void Choice(string choice)
    {
        foreach (var creature in Characters)
        {
            creature.Heal();
        }

        Game.World.Towns.First().DisassembleParty(Characters.Cast<Creature>());
        Destroy(gameObject);
        Active = false;
    }

    public override bool Interact(GameObject player)
    {
        return base.Interact(player);
    }

    public override void OnPlayerExited(GameObject player)
    {
        // Sets Active back on when the player leaves, which Choice turns off.
        Active = true;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Characters = reader.Read<List<Character>>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write(Characters);
    }
}
