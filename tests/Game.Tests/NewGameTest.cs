using System;
using UnityEngine;

// A new game as the start makes it (the scene from SceneBuilder, FlowController.NewGame on world 7, two frames);
// the engine is reset after each test.
public abstract class NewGameTest : IDisposable
{
    protected NewGameTest()
    {
        Engine.Reset();
        MessageLog.ClearMessages();
        SceneBuilder.Build();
        FlowController.Instance.WorldSettings.Id = 7;
        FlowController.Instance.NewGame();
        Engine.Run(2);
    }

    public void Dispose()
    {
        Engine.Reset();
    }
}
