using System;
using System.Linq;
using System.Xml;
using UnityEngine;

public class SerializableDungeonComponent : MonoBehaviour
{
    /// <summary>
    /// Find the parent Dungeon object.
    /// </summary>
    /// <returns>Parent Dungeon object</returns>
    protected Dungeon FindDungeon()
    {
        return FindDungeon(transform.parent);
    }

    /// <summary>
    /// Find the Dungeon, searching up from the specified transform.
    /// </summary>
    /// <param name="t">transform to search</param>
    /// <returns>Dungeon object</returns>
    private Dungeon FindDungeon(Transform t)
    {
        // The search starts at the parent, so a Dungeon on this object itself is never found. With
        // no Dungeon above, t becomes null and GetComponent fails.
        Dungeon d = t.GetComponent<Dungeon>();
        if (d == null)
            d = FindDungeon(t.parent);
        return d;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // The type name that WriteXml puts first is read only to move the reader past it.
        string typeName = reader.Read<string>();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        writer.Write<string>(GetType().ToString());
    }
}
