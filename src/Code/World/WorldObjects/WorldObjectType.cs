/*
 * Asset type for world objects. All types are loaded once from Resources/WorldObjects and cached.
 * FindType looks one up by asset name. BindToTileset fills each type's IconAnimations by resolving
 * its icon names in an atlas, so it must run before those indices are read. IconAnimations is
 * NonSerialized, so it is rebuilt by binding rather than saved.
 */
using UnityEngine;
using System;

public class WorldObjectType : ScriptableObject
{
    public WorldObjectBaseType BaseType;
    public string Description;
    public string ClearDescription;
    public string InteractiveDescription;
    public string[] Icons;
    [NonSerialized]
    public int[] IconAnimations;
    public Transform UI;

    public string Name { get { return name; } }

    private static WorldObjectType[] s_types;

    private static WorldObjectType[] GetTypes()
    {
        if (s_types == null)
        {
            s_types = Array.ConvertAll(Resources.LoadAll("WorldObjects", typeof(WorldObjectType)), o => (WorldObjectType)o);
        }
        return s_types;
    }

    public static WorldObjectType FindType(string name)
    {
        // Gives null when no type has that name.
        return Array.Find(GetTypes(), t => t.Name == name);
    }

    public static void BindToTileset(AnimatedTextureAtlas atlas)
    {
        foreach (var type in GetTypes())
        {
            type.IconAnimations = Array.ConvertAll(type.Icons, icon => atlas.FindAnimationIndex(icon));
        }
    }
}
