/*
 * Renders a 40 by 40 character portrait from atlas sprites named Race_Gender_Part_Variation, and
 * supplies the part lists and colour palettes used to build portrait settings. GetPartVariation
 * indexes the atlas once into a static cache. GetPrimaryColors exposes palette names, which
 * GetPrimaryColor later resolves to gradients. GeneratePortrait clears a texture, then for each
 * part either copies its sprite over the canvas or alpha-blends it on top, optionally recolouring
 * pixels through the primary gradient keyed on their red channel. After every part, Outline rings
 * the visible shapes with black.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


public class PortraitGenerator
{
    /// <summary>
    /// Cache of race → (Gender_Part → variation suffixes), filled on the first GetPartVariation
    /// call and never rebuilt.
    /// </summary>
    static Dictionary<string, Dictionary<string, List<string>>> s_parts;

    public PortraitGenerator()
	{
	}

    static float Intensity(Color c)
    {
        return c.linear.grayscale;
    }

    static Color Blend(Color c0, Color c1, float v)
    {
        return Color.Lerp(c0, c1, v);
    }

    /// <summary>
    /// Source-over blend: colour channels are mixed by the source alpha, and alpha takes the larger
    /// of the two. Example: src (1,0,0,0.5) over dst (0,0,1,1) gives (0.5,0,0.5,1).
    /// </summary>
    static Color Blend(Color src, Color dst)
    {
        var sr = src.r;
        var sg = src.g;
        var sb = src.b;
        var sa = src.a;

        var dr = dst.r;
        var dg = dst.g;
        var db = dst.b;
        var da = dst.a;

        var r = sr * sa + (1.0f - sa) * dr;
        var g = sg * sa + (1.0f - sa) * dg;
        var b = sb * sa + (1.0f - sa) * db;

        var a = Mathf.Max(sa, da);

        return new Color(r, g, b, a);
    }
    /// <summary>
    /// Copies an atlas region into dst, overwriting every pixel. Rect.y is taken as counted from
    /// the top of the atlas, while Texture2D rows count from the bottom, so rows are flipped. With
    /// a 512-high atlas and Rect.y 0, texY is 511 and y = 0 reads that top row, which is written to
    /// dst's top row. The region size comes from dst, not from the entry rect.
    /// </summary>
    static void Copy(Texture2D dst, TextureAtlasEntry entry, Texture2D src)
    {
        int texX = (int)entry.Rect.x;
        int texY = src.height - 1 - (int)entry.Rect.y;

        for (int y = 0; y < dst.height; ++y)
            for (int x = 0; x < dst.width; ++x)
            {
                var srcX = texX + x;
                var srcY = texY - y;

                var color = src.GetPixel(srcX, srcY);

                dst.SetPixel(x, dst.height - 1 - y, color);
            }
    }

    /// <summary>
    /// The order here is the layering order: the first part is copied as the base and later ones
    /// are blended over it. Any race not named, Human included, gets the full list.
    /// </summary>
    public static string[] GetPartNames(string race)
    {
        switch (race)
        {
            case "Fae":
                return new string[] { "Wings", "Head" };
            case "Golem":
                return new string[] { "Head", "Eyes", "Mouth" };
            case "Lizard":
                return new string[] { "Head", "Eyes", "Mouth", "Nose" };
            default:
                return new string[] { "Head", "Ears", "Eyes", "EyeBrow", "Mouth", "Beard", "Nose", "Hair" };
        }
    }

    /// <summary>
    /// Returns the variation suffixes for one part of the settings' race and gender. On the first
    /// call it scans the given atlas for every race, gender and part, storing the name remainder
    /// after Race_Gender_Part_; an entry Human_Male_Hair_3 is stored as 3 under Human, Male_Hair.
    /// Later calls read the cache and ignore their atlas argument. A race outside the four listed,
    /// a gender other than Male or Female, or a part not in that race's GetPartNames throws
    /// KeyNotFoundException.
    /// </summary>
    public static IEnumerable<string> GetPartVariation(TextureAtlas atlas, PortraitSettings settings, string part)
    {
        if (s_parts == null)
        {
            var races = new string[] { "Human", "Lizard", "Fae", "Golem" };
            var genders = new string[] { "Male", "Female" };

            s_parts = new Dictionary<string, Dictionary<string, List<string>>>();
            foreach (var r in races)
            {
                var genderDict = new Dictionary<string, List<string>>();
                s_parts[r] = genderDict;

                foreach (var n in GetPartNames(r))
                {
                    foreach (var g in genders)
                    {
                        var partList = new List<string>();
                        genderDict[g + "_" + n] = partList;
                        var prefix = r + "_" + g + "_" + n + "_";

                        foreach (var te in atlas.Entries)
                        {
                            if (te.Name.StartsWith(prefix))
                            {
                                var name = te.Name.Substring(prefix.Length);
                                partList.Add(name);
                            }
                        }
                    }
                }
            }
        }


        return s_parts[settings.Race][settings.Gender + "_" + part];
    }

    static Dictionary<string, ColorGradient> s_hairColors;
    /// <summary>
    /// Built lazily once. Each entry is a two-colour gradient that GeneratePortrait samples at a
    /// pixel's red channel.
    /// </summary>
    static void InitHairColors()
    {
        if (s_hairColors == null)
        {
            s_hairColors = new Dictionary<string, ColorGradient>();
            s_hairColors.Add("LightBlond", new ColorGradient(new Color(0.88235295f, 0.7647059f, 0.61960787f), new Color(0.8f, 0.68235296f, 0.5372549f)));
            s_hairColors.Add("Blond", new ColorGradient(new Color(0.78431374f, 0.65882355f, 0.4392157f), new Color(0.8627451f, 0.7372549f, 0.5176471f)));
            s_hairColors.Add("DarkBlond", new ColorGradient(new Color(0.6313726f, 0.44313726f, 0.25882354f), new Color(0.78039217f, 0.6117647f, 0.4f)));
            s_hairColors.Add("Red", new ColorGradient(new Color(0.5568628f, 0.26666668f, 0.16470589f), new Color(0.5058824f, 0.22352941f, 0.13333334f)));
            s_hairColors.Add("LightBrown", new ColorGradient(new Color(0.46666667f, 0.3137255f, 0.16470589f), new Color(0.61960787f, 0.4745098f, 0.27058825f)));
            s_hairColors.Add("Brown", new ColorGradient(new Color(0.4862745f, 0.3372549f, 0.19607843f), new Color(0.3882353f, 0.24705882f, 0.10980392f)));
            s_hairColors.Add("DarkBrown", new ColorGradient(new Color(0.36078432f, 0.2627451f, 0.18039216f), new Color(0.28235295f, 0.18431373f, 0.10980392f)));
            s_hairColors.Add("Black", new ColorGradient(new Color(0.12156863f, 0.11764706f, 0.14901961f), new Color(0.050980393f, 0.050980393f, 0.09019608f)));
            s_hairColors.Add("BrightRed", new ColorGradient(new Color(0.7529412f, 0.21568628f, 0.16470589f), new Color(0.8117647f, 0.32941177f, 0.20392157f)));
            s_hairColors.Add("Purple", new ColorGradient(new Color(0.32941177f, 0.14117648f, 0.1882353f), new Color(0.36078432f, 0.19607843f, 0.2f)));
            s_hairColors.Add("Golden", new ColorGradient(new Color(0.5803922f, 0.41960785f, 0.05882353f), new Color(0.7137255f, 0.5372549f, 0.03137255f)));
            s_hairColors.Add("Pink", new ColorGradient(new Color(0.5529412f, 0.08627451f, 0.19607843f), new Color(0.78039217f, 0.14509805f, 0.29803923f)));
            s_hairColors.Add("Green", new ColorGradient(new Color(0.24705882f, 0.4f, 0.18431373f), new Color(0.33333334f, 0.5176471f, 0.20392157f)));
            s_hairColors.Add("Gray", new ColorGradient(new Color(0.29411766f, 0.28235295f, 0.25490198f), new Color(0.43137255f, 0.39607844f, 0.36862746f)));
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException unless name is one of the keys returned by GetPrimaryColors.
    /// </summary>
    static ColorGradient GetHairColor(string name)
    {
        InitHairColors();
        return s_hairColors[name];
    }

    static Dictionary<string, ColorGradient> s_lizardSkinColors;
    static Dictionary<string, ColorGradient> s_golemSkinColors;

    /// <summary>
    /// Unlike InitHairColors this has no null check, so each call rebuilds the dictionary.
    /// </summary>
    static void InitLizardSkinColors()
    {
        s_lizardSkinColors = new Dictionary<string, ColorGradient>();
        s_lizardSkinColors.Add("Lizard Green", new ColorGradient(new Color(0.3764706f, 0.47058824f, 0.0f), new Color(0.8f, 0.9019608f, 0.36862746f)));
        s_lizardSkinColors.Add("Lizard Dark Brown", new ColorGradient(new Color(0.2509804f, 0.24705882f, 0.24313726f), new Color(0.6313726f, 0.6156863f, 0.5176471f)));
        s_lizardSkinColors.Add("Lizard Tan", new ColorGradient(new Color(0.627451f, 0.46666667f, 0.28627452f), new Color(0.94509804f, 0.8509804f, 0.7176471f)));
    }

    static void InitGolemSkinColors()
    {
        s_golemSkinColors = new Dictionary<string, ColorGradient>();
        s_golemSkinColors.Add("Golem Brown", new ColorGradient(new Color(0.2509804f, 0.24705882f, 0.24313726f), new Color(0.6313726f, 0.6156863f, 0.5176471f)));
        s_golemSkinColors.Add("Golem Tan", new ColorGradient(new Color(0.627451f, 0.46666667f, 0.28627452f), new Color(0.94509804f, 0.8509804f, 0.7176471f)));
    }

    static ColorGradient GetLizardColor(string name)
    {
        InitLizardSkinColors();
        return s_lizardSkinColors[name];
    }

    static ColorGradient GetGolemColor(string name)
    {
        InitGolemSkinColors();
        return s_golemSkinColors[name];
    }

    /// <summary>
    /// Names the palette that CreateSettings picks PrimaryColor from: skin tones for Lizard and
    /// Golem, hair colours for every other race. GetPrimaryColor must split races the same way, or
    /// the stored name won't be found.
    /// </summary>
    public static string[] GetPrimaryColors(PortraitSettings settings)
    {
        switch (settings.Race)
        {
            case "Lizard":
                InitLizardSkinColors();
                return s_lizardSkinColors.Keys.ToArray();

            case "Golem":
                InitGolemSkinColors();
                return s_golemSkinColors.Keys.ToArray();

            default:
                InitHairColors();
                return s_hairColors.Keys.ToArray();
        }
    }

    static ColorGradient GetPrimaryColor(PortraitSettings settings)
    {
        switch (settings.Race)
        {
            case "Lizard":
                return GetLizardColor(settings.PrimaryColor);

            case "Golem":
                return GetGolemColor(settings.PrimaryColor);

            default:
                return GetHairColor(settings.PrimaryColor);
        }
    }

    /// <summary>
    /// Maps one atlas pixel to the colour that is drawn; used to recolour greyscale sprites.
    /// </summary>
    delegate Color ColorTransform(Color srcClr);

    /// <summary>
    /// Uses the same row flipping as the plain Copy, but each pixel passes through Transform before
    /// it overwrites dst.
    /// </summary>
    static void Copy(Texture2D dst, TextureAtlasEntry entry, Texture2D src, ColorTransform Transform)
    {
        int texX = (int)entry.Rect.x;
        int texY = src.height - 1 - (int)entry.Rect.y;

        for (int y = 0; y < dst.height; ++y)
            for (int x = 0; x < dst.width; ++x)
            {
                var srcX = texX + x;
                var srcY = texY - y;

                var srcColor = src.GetPixel(srcX, srcY);
                var transformed = Transform(srcColor);

                dst.SetPixel(x, dst.height - 1 - y, transformed);
            }
    }

    /// <summary>
    /// Like the transforming Copy, but the transformed pixel is blended over what dst already
    /// holds, so transparent sprite pixels leave earlier parts visible.
    /// </summary>
    static void Composite(Texture2D dst, TextureAtlasEntry entry, Texture2D src, ColorTransform Transform)
    {
        int texX = (int)entry.Rect.x;
        int texY = src.height - 1 - (int)entry.Rect.y;

        for (int y = 0; y < dst.height; ++y)
            for (int x = 0; x < dst.width; ++x)
            {
                var srcX = texX + x;
                var srcY = texY - y;

                var srcColor = src.GetPixel(srcX, srcY);

                var transformed = Transform(srcColor);

                var blended = Blend(transformed, dst.GetPixel(x, dst.height - 1 - y));
                dst.SetPixel(x, dst.height - 1 - y, blended);
            }
    }

    /// <summary>
    /// Blends the unaltered atlas pixel over dst.
    /// </summary>
    static void Composite(Texture2D dst, TextureAtlasEntry entry, Texture2D src)
    {
        int texX = (int)entry.Rect.x;
        int texY = src.height - 1 - (int)entry.Rect.y;

        for (int y = 0; y < dst.height; ++y)
            for (int x = 0; x < dst.width; ++x)
            {
                var srcX = texX + x;
                var srcY = texY - y;

                var srcColor = src.GetPixel(srcX, srcY);
                var blended = Blend(srcColor, dst.GetPixel(x, dst.height - 1 - y));

                dst.SetPixel(x, dst.height - 1 - y, blended);
            }
    }
    /// <summary>
    /// Reverses the blend order: the existing dst pixel goes over the atlas pixel, so the sprite
    /// shows only where dst is transparent or partly so.
    /// </summary>
    static void CompositeInv(Texture2D dst, TextureAtlasEntry entry, Texture2D src)
    {
        int texX = (int)entry.Rect.x;
        int texY = src.height - 1 - (int)entry.Rect.y;

        for (int y = 0; y < dst.height; ++y)
            for (int x = 0; x < dst.width; ++x)
            {
                var srcX = texX + x;
                var srcY = texY - y;

                var srcColor = src.GetPixel(srcX, srcY);
                var dstColor = dst.GetPixel(x, dst.height - 1 - y);

                var blended = Blend(dstColor, srcColor);
                dst.SetPixel(x, dst.height - 1 - y, blended);
            }
    }

    /// <summary>
    /// Looks up Human_Male_BG_ plus the class name; if it is missing, logs a warning and uses the
    /// fighter background.
    /// </summary>
    public static TextureAtlasEntry GetBackground(CharacterClass c)
    {
        var name = "Human_Male_BG_" + c.Name;

        var te = GameUI.PortraitAtlas.FindEntry(name);
        if (te == null)
        {
            Debug.LogWarning("Background not found: "+name);
            te = GameUI.PortraitAtlas.FindEntry("Human_Male_BG_Fighter");
        }

        return te;
    }

    /// <summary>
    /// Draws on a fresh 40x40 texture; point filtering and clamping keep the pixels sharp when
    /// scaled. The returned texture already has Apply called.
    /// </summary>
    public static Texture2D GeneratePortrait(PortraitSettings settings)
    {
        Texture2D dst = new Texture2D(40, 40, TextureFormat.ARGB32, false, false);

        dst.wrapMode = TextureWrapMode.Clamp;
        dst.filterMode = FilterMode.Point;

        var atlas = GameUI.PortraitAtlas;

        // Resolved before any drawing, so an unknown PrimaryColor throws before any part is read.
        var primaryGradient = GetPrimaryColor(settings);

        var clearColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        // Starts fully transparent, so blends and Outline see alpha 0 wherever no part has drawn.
        for (int y = 0; y < dst.height; ++y)
            for (int x = 0; x < dst.width; ++x)
                dst.SetPixel(x, y, clearColor);


        {
            foreach (var part in settings.Parts)
            {
                // A missing atlas entry is logged and that part is skipped.
                var name = settings.Race + "_" + settings.Gender + "_" + part.Name + "_" + part.Variation;
                var te = atlas.FindEntry(name);

                if (te == null)
                {
                    Debug.Log("Not found " + name);
                    continue;
                }

                // Lizard and Golem sprites are recoloured: every part samples the skin gradient at
                // the pixel's red channel and keeps the sprite's alpha.
                if (settings.Race == "Lizard" || settings.Race == "Golem")
                {
                    switch (part.Name)
                    {
                        case "Head":
                            Copy(dst, te, atlas.Texture, (Color clr)=>
                            {
                                var intensity = clr.r;
                                var color = primaryGradient.GetColor(intensity);
                                color.a = clr.a;
                                return color;
                            });
                            break;
                        // Eye pixels with red up to 0.75 are stretched over the whole gradient
                        // (0.375 samples at 0.5); brighter pixels keep their atlas colour.
                        case "Eyes":
                            Composite(dst, te, atlas.Texture, (Color clr) =>
                            {
                                var intensity = clr.r;
                                Color color;
                                if(intensity <= 0.75f)
                                    color = primaryGradient.GetColor(intensity / 0.75f);
                                else
                                    color = clr;
                                color.a = clr.a;
                                return color;
                            });
                            break;
                        default:
                            Composite(dst, te, atlas.Texture, (Color clr) =>
                            {
                                var intensity = clr.r;
                                var color = primaryGradient.GetColor(intensity);
                                color.a = clr.a;
                                return color;
                            });
                            break;
                    }
                }
                else if (settings.Race == "Fae")
                {
                    switch (part.Name)
                    {
                        case "Wings":
                            Copy(dst, te, atlas.Texture);
                            break;
                        default:
                            Composite(dst, te, atlas.Texture);
                            break;
                    }
                }
                else
                {
                    // Other races: the head is copied as the base, hair, beard and eyebrows are
                    // tinted with the hair gradient, and the remaining parts are blended
                    // unchanged.
                    switch (part.Name)
                    {
                        case "Head":
                            Copy(dst, te, atlas.Texture);
                            break;
                        case "Hair":
                        case "Beard":
                        case "EyeBrow":
                            Composite(dst, te, atlas.Texture, (Color clr) =>
                            {
                                var intensity = clr.r;
                                var color = primaryGradient.GetColor(intensity);
                                color.a = clr.a;
                                return color;
                            });
                            break;
                        default:
                            Composite(dst, te, atlas.Texture);
                            break;
                    }
                }


                // Runs after each part, so every layer gets its own outline; a later part blended
                // over it can cover it.
                dst = Outline(dst);
           }
        }

        // Uploads the SetPixel changes to the GPU; without it the texture keeps showing its old
        // contents.
        dst.Apply();
        return dst;
    }

    /// <summary>
    /// Compares RGB only; alpha is ignored.
    /// </summary>
    static bool ColorEqual(Color c0, Color c1)
    {
        return c0.r == c1.r && c0.g == c1.g && c0.b == c1.b;
    }

    /// <summary>
    /// Paints black every fully transparent pixel whose left, right, upper or lower neighbour has
    /// alpha above 0 and is not pure black. Neighbours are read from a snapshot taken before the
    /// loop, so pixels blackened in this pass don't extend the outline further. Black outline
    /// pixels from earlier passes never seed new ones, so repeated calls keep it one pixel wide.
    /// </summary>
    static Texture2D Outline(Texture2D bmp)
    {
        var pixels = bmp.GetPixels();
        for (int y = 0; y < bmp.height; ++y)
        {
            for (int x = 0; x < bmp.width; ++x)
            {
                var c = pixels[x + y * bmp.width];
                if (c.a == 0)
                {
                    bool hasNeighbors = false;
                    // i = 0 checks x+1 and i = 1 checks x-1; neighbours outside the texture are
                    // skipped.
                    for (int i = 0; i < 2; ++i)
                    {
                        int nx = x + 1 - 2 * i;
                        if (nx < 0 || nx >= bmp.width)
                            continue;

                        var nc = pixels[nx + y * bmp.width];
                        if (nc.a > 0 && !ColorEqual(nc, Color.black))
                        {
                            hasNeighbors = true;
                            break;
                        }
                    }
                    for (int i = 0; i < 2; ++i)
                    {
                        int ny = y + 1 - 2 * i;
                        if (ny < 0 || ny >= bmp.height)
                            continue;

                        var nc = pixels[x + ny * bmp.width];
                        if (nc.a > 0 && !ColorEqual(nc, Color.black))
                        {
                            hasNeighbors = true;
                            break;
                        }
                    }

                    if (hasNeighbors)
                    {
                        c = Color.black;
                        bmp.SetPixel(x, y, c);
                    }
                }
            }
        }


        return bmp;
    }
}
