/*
 * Keeps one scene-persistent manager that holds the portrait atlas and colour palettes, and builds
 * random portrait settings for a race and gender. CreateSettings asks PortraitGenerator for the
 * race's palette names and its part list, then picks one atlas variation for each part.
 * PortraitGenerator.GeneratePortrait later renders those settings.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PortraitManager : MonoBehaviour
{
    public TextureAtlas PortraitTexture;

    public PortraitColor[] SkinColors;
    public PortraitColor[] HairColors;

    public static PortraitManager Instance;

    /// <summary>
    /// The first instance to wake becomes the shared one and survives scene loads; later instances
    /// stay alive but never replace it.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Picks uniformly among atlas entries named type_part…; the integer Random.Range excludes its
    /// upper bound, so sel runs from 0 to count-1.
    /// </summary>
    static string ChooseRandomPart(TextureAtlas atlas, string portraitType, string partName)
    {
        var partPrefix = portraitType + "_" + partName;

        var parts = atlas.Entries.Where(te => te.Name.StartsWith(partPrefix));
        var sel = UnityEngine.Random.Range(0, parts.Count());

        var part = parts.ElementAt(sel);
        return part.Name;
    }

    public PortraitSettings CreateSettings(string race, string gender)
    {
        PortraitSettings settings = new PortraitSettings
        {
            Race = race,
            Gender = gender,
            Parts = new List<PortraitPart>()
        };

        settings.PrimaryColor = RandomEx.FromArray(PortraitGenerator.GetPrimaryColors(settings));
        
        var partNames = PortraitGenerator.GetPartNames(settings.Race);

        // Parts are added in GetPartNames order, which is also the order GeneratePortrait layers
        // them.
        foreach (var p in partNames)
        {
            var vars = PortraitGenerator.GetPartVariation(PortraitTexture, settings, p);
            // An empty variation list is only logged here; the part is still added.
            if (vars.Count() == 0)
            {
                Debug.Log("No parts : " + p);
            }
            var part = new PortraitPart
            {
                Name = p,
                Variation = RandomEx.FromArray(vars)
            };


            settings.Parts.Add(part);
        }
        return settings;
    }
}
