using System;
using System.Linq;
using UnityEngine;

// A new game as the start makes it (the scene from SceneBuilder, FlowController.NewGame on world 7, two frames);
// the engine is reset after each test.
public abstract class NewGameTest : IDisposable
{
    protected NewGameTest()
    {
        Engine.Reset();
        // Cleared so tests that look for a message see only this game's messages.
        MessageLog.ClearMessages();
        SceneBuilder.Build();
        // Set before NewGame so every test plays the same world.
        FlowController.Instance.WorldSettings.Id = 7;
        FlowController.Instance.NewGame();
        // Two frames let the new game's scene start before a test acts.
        Engine.Run(2);
    }

    public void Dispose()
    {
        Engine.Reset();
    }

    protected static void Click(float x, float y)
    {
        Engine.Click(x, y);
        // One frame lets the UI handle the click before the test checks the result.
        Engine.Frame();
    }

    // A click where the world renderer shows the tile's centre.
    protected static void ClickTile(Point p, int button)
    {
        HexTileRenderer r = GameObject.Find("World Renderer").GetComponent<HexTileRenderer>();
        // Screen centre plus the tile's offset from the view, scaled. With magnification 2 and the
        // tile 10 units right of the view, the click lands at (180, 120).
        Vector2 at = new Vector2(160f, 120f) + r.Magnification * (r.TileCenterToWorld(p) - r.View);
        Engine.Click(at.x, at.y, button);
        Engine.Frame();
    }

    // The selected party routed onto p with right clicks (route, then go) and moved there.
    protected static void RouteTo(Point p)
    {
        ClickTile(p, 1);
        ClickTile(p, 1);
        Engine.Run(20);
    }

    // A land tile two steps from the home town that has nothing on it, with a new object of the given type there.
    protected static WorldObject PlaceNextToHome(string type)
    {
        World w = Game.World;
        Point home = w.Towns.First().Position;
        Point p = w.Terrain.Neighbours(home).SelectMany(n => w.Terrain.Neighbours(n))
            .First(n => n != home && w.FindObject(n) == null && w.Terrain[n] != (byte)TerrainType.Water && !w.Terrain.Neighbours(home).Contains(n));
        return w.AddObject(WorldObject.CreateObject(WorldObjectType.FindType(type), p));
    }

    protected static T[] Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindSceneObjectsOfType(typeof(T)).Cast<T>().ToArray();
    }
}
