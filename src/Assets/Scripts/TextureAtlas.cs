/*
 * A set of named rectangles within one texture, stored as a Unity asset, with lookups by entry
 * name.
 */
using UnityEngine;
using System;

[System.Serializable]
public class TextureAtlasEntry
{
    public string Name;
    public Rect Rect;
    public Rect UvRect;
}

[System.Serializable]
public class TextureAtlas : ScriptableObject
{
    public Texture2D Texture;
    public TextureAtlasEntry[] Entries;
    public int Value;

    public int FindIndex(string name)
    {
        return Array.FindIndex(Entries, e => e.Name == name); 
    }

    /// <summary>
    /// Returns the first entry with that name, or null when none matches.
    /// </summary>
    public TextureAtlasEntry FindEntry(string name) {
        int index = FindIndex(name);
        if (index != -1) {
            return Entries[index];
        }
        return null;
    }
}
