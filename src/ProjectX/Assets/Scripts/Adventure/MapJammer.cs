/*
 * Map jammer that adds itself to Dungeon.Jammers when it starts. Choosing Yes logs that it was
 * disabled and destroys it; leaving its tile sets Active again.
 */
using UnityEngine;
using System;
using System.Xml;

public class MapJammer : AdventureDialog
{
    public int Range;

	// Use this for initialization
    protected new void Start()
    {
        // Registration happens before base.Start runs.
        Dungeon.Instance.Jammers.Add(this);
        base.Start();

        enabled = false;
    }

    protected override void Choice(string choice)
    {
        if (choice == "Yes")
        {
            MessageLog.AddMessage("Disabled the Jammer", Color.yellow);

            UnityEngine.Object.DestroyObject(gameObject);
        }
        else
            Active = false;
    }

    public override void OnPlayerExited(GameObject player)
    {
        Active = true;
    }

    /// <summary>
    /// No fields of its own are read, so Range is not persisted and keeps its scene or prefab
    /// value.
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
