/*
 * Serializable race, gender, primary color name and list of parts, all kept as strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PortraitSettings
{
    public string Race;
    public string Gender;
    public string PrimaryColor;
    public List<PortraitPart> Parts;
}
