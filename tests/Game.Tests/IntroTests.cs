using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The intro as the start plays it: the intro scene from SceneBuilder, its script (Intro/Script) run frame by frame.
public class IntroTests : IDisposable
{
    readonly IntroAnimationPlayer m_intro;

    public IntroTests()
    {
        // Reset first so the intro is built on a fresh engine, with nothing left over from an
        // earlier test.
        Engine.Reset();
        m_intro = SceneBuilder.BuildIntro();
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    // The events playing: their type, and the text or image they show.
    string[] Playing()
    {
        // The order follows the intro's child events; events other than text and image show only
        // their type name.
        return m_intro.GetComponentsInChildren<IntroEvent>().Select(e => e.GetType().Name
            + (e is IntroEventText ? " " + ((IntroEventText)e).Text : e is IntroEventImage ? " " + ((IntroEventImage)e).ImageName : "")).ToArray();
    }

    [Fact]
    public void ScriptPlaysCommandByCommandAndTextByText()
    {
        Engine.Run(1);
        Assert.Equal(new[] { "IntroEventFade", "IntroEventImage Crystal", "IntroEventText Long ago, five crystals lit the land." }, Playing());
        Engine.Run(34); // past the first text's Length (3 s) and the fade's (2 s); the image is static
        Assert.Equal(new[] { "IntroEventImage Crystal", "IntroEventText Towns grew rich and safe in their light." }, Playing());
        Engine.Run(30); // the second text is over: the image fades out while Wait holds the script
        Assert.Equal(new[] { "IntroEventImage Crystal", "IntroEventRemoveImage", "IntroEventWait" }, Playing());
        // Wait pauses the player, so no later command starts until the wait ends.
        Assert.True(m_intro.Paused);
        Engine.Run(15);
        Assert.Equal(new[] { "IntroEventImage Dungeon", "IntroEventText Then the crystals went dark, one by one," }, Playing());
    }

    [Fact]
    public void ClickSkipsTheTextAtOnce()
    {
        Engine.Run(5);
        // A click at the screen centre during the first text ends it; two frames later the second
        // text is playing.
        Engine.Click(160, 120);
        Engine.Run(2);

        Assert.Equal(new[] { "IntroEventImage Crystal", "IntroEventText Towns grew rich and safe in their light." }, Playing());
    }
}
