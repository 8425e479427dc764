/*
 * A serializable name and variation pair, listed in PortraitSettings.Parts.
 */
using System;

[Serializable]
public class PortraitPart
{
    public string Name;
    public string Variation;
}
