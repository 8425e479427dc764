using System;
using System.IO;
using UnityEngine;
using Xunit;

// The small components in their scenes: a new game's party in a cave (its monsters' sprites, the adventure camera)
// with a fountain and an artifact pillar from their prefabs, and the dungeon randomizer's tool scene.
// (TownCameraController: TownTests.)
public class ComponentsTests : NewGameTest
{
    static Transform Spawn(string prefab)
    {
        // Resources.Load and Instantiate both return a plain Object, so the clone is cast to
        // GameObject to reach its transform.
        return ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab))).transform;
    }

    [Fact]
    public void WaterScrollsItemsBobSpritesFaceTheCameraAndTheViewportIsKept()
    {
        Point cave = PlaceNextToHome("Cave").Position;
        RouteTo(cave);
        ClickTile(cave, 0);
        Click(278, 208); // Enter
        Transform fountain = Spawn("Dungeon/Parts/Fountain");
        Transform pillar = Spawn("Dungeon/Parts/ArtifactPillar");
        Material water = fountain.FindChild("Water").renderer.material;
        Vector3 artifact = pillar.FindChild("Artifact").localPosition;
        // A tilted camera makes the billboard check below mean something: with the identity
        // rotation a sprite's rotation would equal its base rotation whether or not it follows the
        // camera.
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(30f, 45f, 0f));

        // Errors show up as "[Exception]" on the console, so stdout is captured for the run and
        // restored in the finally, even if the run throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { Engine.Run(3); } finally { Console.SetOut(console); }

        Assert.DoesNotContain("[Exception]", log.ToString());
        Assert.NotNull(SoundManager.Instance);
        Assert.True(water.mainTextureOffset.x > 0f && water.mainTextureOffset.y > 0f);
        Assert.NotEqual(artifact, pillar.FindChild("Artifact").localPosition);
        Billboard[] sprites = Find<Billboard>();
        Assert.NotEmpty(sprites);
        Assert.All(sprites, b => Assert.Equal(Camera.main.transform.rotation * b.BaseRotation, b.transform.rotation));
        // The adventure camera draws into the part of the screen left of and above the party
        // panel, and the run must not change this.
        Assert.Equal(new Rect(0f, 0.2f, 0.6f, 0.8f), Camera.main.rect);
    }

    [Fact]
    public void TheRandomizerBuildsADungeonOfARandomStyleAndSizeAndTheCameraLooksOverIt()
    {
        Engine.Reset();
        SceneBuilder.BuildRandomizer();
        Engine.Frame();
        Dungeon dungeon = Dungeon.Instance;
        Assert.Contains(dungeon.Style, GameObject.Find("DungeonRandomizer").GetComponent<DungeonRandomizer>().Styles);
        Assert.InRange(dungeon.Width, 12, 31);
        Assert.InRange(dungeon.Height, 12, 31);
        var map = dungeon.GetFloor(0, 0);
        Assert.Equal(new[] { dungeon.Width, dungeon.Height }, new[] { map.Width, map.Height });
        Vector3 first = Camera.main.transform.position;
        // Width and Height are ints, so the halves round down: for 20 by 15 the camera starts at
        // (10, 20, 15), with 15/2 = 7 plus 8.
        Assert.Equal(new Vector3(dungeon.Width / 2, Mathf.Max(dungeon.Width, dungeon.Height), dungeon.Height / 2 + 8f), first);

        Engine.Run(300); // a new dungeon every 10 units of 1/30 a frame
        Assert.NotEqual(first, Camera.main.transform.position);
        Assert.NotSame(map, dungeon.GetFloor(0, 0));

        // With a speed the camera circles the centre at its height.
        Camera.main.GetComponent<CameraOrbiter>().Speed = 1f;
        Vector3 at = Camera.main.transform.position;
        Engine.Run(2);
        Assert.NotEqual(at, Camera.main.transform.position);
        // Only x and z may change while the camera orbits.
        Assert.Equal(at.y, Camera.main.transform.position.y);
    }
}
