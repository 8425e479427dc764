using UnityEngine;

/// <summary>
/// Data for one button: name, ToolInfo text, atlas image entry and key bindings.
/// </summary>
public struct ButtonInfo
{
    public string Name;
    public string ToolInfo;
    public TextureAtlas Atlas;
    public int AtlasEntry;
    public KeyCode[] Keys;
}
