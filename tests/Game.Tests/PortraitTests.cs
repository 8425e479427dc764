/*
 * Tests portrait generation on a new game. The constructor paints a grey square into every entry
 * of the portrait atlas so that generated portraits have opaque pixels and outlines to check. The
 * tests compare the hero's profile texture with GeneratePortrait, check determinism, outline and
 * recolouring for two races, check gender-specific variations by clearing a private static cache
 * through reflection, and check that a variation the atlas lacks leaves that part out.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PortraitTests : NewGameTest
{
    public PortraitTests()
    {
        // The blank atlas painted for the test: every part a mid-grey square in the middle of its rect.
        Texture2D atlas = GameUI.PortraitAtlas.Texture;
        // Pixels 10..29 on both axes inside each entry rect are painted; the rect's y counts from
        // the top, so rows are flipped against the bottom-up rows of Texture2D.
        foreach (TextureAtlasEntry e in GameUI.PortraitAtlas.Entries)
        {
            for (int y = 10; y < 30; y++)
                for (int x = 10; x < 30; x++)
                    atlas.SetPixel((int)e.Rect.x + x, atlas.height - 1 - ((int)e.Rect.y + y), new Color(0.5f, 0.5f, 0.5f, 1f));
        }
    }

    /// <summary>
    /// Reads with y counted from the top, using the same flip as the painting.
    /// </summary>
    static Color Pixel(Texture2D t, int x, int yFromTop)
    {
        return t.GetPixel(x, t.height - 1 - yFromTop);
    }

    [Fact]
    public void TheProfileShowsTheHerosGeneratedPortrait()
    {
        Character leader = (Character)Game.World.Parties[0].Party.Leader;
        // The world screen drew it from the blank atlas; it is drawn again from the painted one.
        Assert.NotNull(leader.PortraitTexture);
        // Clearing the texture and running a frame makes the profile draw it again, now from the
        // painted atlas.
        leader.PortraitTexture = null;
        Engine.Frame();

        Texture2D shown = leader.PortraitTexture;
        // A generated portrait is expected to be 40 by 40.
        Assert.Equal(40, shown.width);
        Assert.Equal(40, shown.height);
        Assert.Equal(PortraitGenerator.GeneratePortrait(leader.Portrait).GetPixels(), shown.GetPixels());
    }

    [Theory]
    [InlineData("Human", "Male")]
    [InlineData("Golem", "Male")]
    public void EachRaceGetsItsPartsRecolouredAndOutlined(string race, string gender)
    {
        PortraitSettings settings = PortraitManager.Instance.CreateSettings(race, gender);
        // Settings list the race's parts in GetPartNames order, each starting at variation "0".
        Assert.Equal(PortraitGenerator.GetPartNames(race), settings.Parts.Select(p => p.Name));
        Assert.All(settings.Parts, p => Assert.Equal("0", p.Variation));

        Texture2D portrait = PortraitGenerator.GeneratePortrait(settings);
        // The same settings must give the same pixels twice.
        Assert.Equal(portrait.GetPixels(), PortraitGenerator.GeneratePortrait(settings).GetPixels());
        // The corner is transparent, and (9,20), just left of the square painted from 10, is
        // black: the outline.
        Assert.Equal(0f, Pixel(portrait, 0, 0).a);
        Assert.Equal(Color.black, Pixel(portrait, 9, 20));

        // Human hair and golem skin take the primary colour: another colour, another portrait.
        Color centre = Pixel(portrait, 20, 20);
        Assert.Equal(1f, centre.a);
        // Picks a primary colour other than the current one; the centre pixel must then change.
        settings.PrimaryColor = PortraitGenerator.GetPrimaryColors(settings).First(c => c != settings.PrimaryColor);
        Assert.NotEqual(centre, Pixel(PortraitGenerator.GeneratePortrait(settings), 20, 20));
    }

    // A part's variations are those of the portrait's gender, each once; a part the atlas lacks is left out.
    [Fact]
    public void VariationsFollowTheGenderAndAMissingPartIsLeftOut()
    {
        // s_parts is reset to null so the next calls see the added entries, and reset again in
        // finally so later calls build from the atlas anew.
        FieldInfo cache = typeof(PortraitGenerator).GetField("s_parts", BindingFlags.NonPublic | BindingFlags.Static);
        TextureAtlas atlas = GameUI.PortraitAtlas;
        // Adds two female hair entries, variations "0" and "1".
        atlas.Entries = atlas.Entries.Concat(new[] { "0", "1" }.Select(v => new TextureAtlasEntry { Name = "Human_Female_Hair_" + v })).ToArray();
        cache.SetValue(null, null);
        try
        {
            Assert.Equal(new[] { "0" }, PortraitGenerator.GetPartVariation(atlas, new PortraitSettings { Race = "Human", Gender = "Male" }, "Hair"));
            Assert.Equal(new[] { "0", "1" }, PortraitGenerator.GetPartVariation(atlas, new PortraitSettings { Race = "Human", Gender = "Female" }, "Hair"));
        }
        finally
        {
            cache.SetValue(null, null);
        }

        PortraitSettings settings = PortraitManager.Instance.CreateSettings("Human", "Male");
        // Variation "9" is not in the atlas; the portrait must equal one built with that part
        // removed.
        settings.Parts.Last().Variation = "9";
        Texture2D portrait = PortraitGenerator.GeneratePortrait(settings);
        settings.Parts.RemoveAt(settings.Parts.Count - 1);
        Assert.Equal(PortraitGenerator.GeneratePortrait(settings).GetPixels(), portrait.GetPixels());
    }
}
