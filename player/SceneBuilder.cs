/*
 * Recreates Unity's scene loading in code for three scenes: the game, the dungeon randomizer and
 * the intro. Create makes each object inactive, Add attaches components and fills their null
 * string, array and list fields, and Load fetches resources for the inspector references. Only
 * after all of that are the objects activated, in a fixed order. Because of this order, every
 * reference is in place before any Awake or OnEnable runs, and an object's Awake can only rely on
 * objects activated ahead of it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Builds the game's scene as Unity would load it: every object is set up inactive with its components and
// inspector references, then the objects are activated in scene order (Awake, OnEnable); Start runs on the first frame.
public static class SceneBuilder
{
    public static void Build()
    {
        // The root holds the game's manager components, which later code reaches through their
        // instances.
        GameObject root = Create("Game", "Untagged");
        root.AddComponent<AudioSource>();
        Add<SoundManager>(root);
        FlowController flow = Add<FlowController>(root);
        flow.WorldTextures = Load<AnimatedTextureAtlas>("World/WorldTextures");
        flow.MainMenuCamera = Load<Camera>("Cameras/MainMenu");
        flow.AdventureCamera = Load<Camera>("Cameras/Adventure");
        flow.TownCamera = Load<Camera>("Cameras/Town");
        flow.WorldCamera = Load<Camera>("Cameras/World");
        AddGameUI(root);
        Add<GameUIEx>(root);
        UIManager uiManager = Add<UIManager>(root);
        uiManager.GameMenu = Load<UIDialog>("UI/GameMenu");
        uiManager.QuestMenu = Load<UIDialog>("UI/QuestMenu");
        Add<ToolTipUI>(root);
        ClassManager classes = Add<ClassManager>(root);
        // This loop sets the index order of ClassManager.Classes: Fighter 0, Rogue 1, Priest 2,
        // Mage 3.
        foreach (string name in new[] { "Fighter", "Rogue", "Priest", "Mage" })
        {
            classes.Classes.Add(Load<CharacterClass>("Classes/" + name));
        }
        Add<PortraitManager>(root).PortraitTexture = Load<TextureAtlas>("UI/Portraits");

        GameObject worldRenderer = Create("World Renderer", "Untagged");
        // The same resource path that gives the flow controller its animated atlas is loaded here
        // as a plain TextureAtlas.
        Add<HexTileRenderer>(worldRenderer).TileSet = Load<TextureAtlas>("World/WorldTextures");

        GameObject world = Create("WorldUI", "World");
        WorldUI worldUI = Add<WorldUI>(world);
        worldUI.WorldObjectUI = Load<UIDialog>("UI/WorldObjectUI");
        worldUI.PartyInventoryUI = Load<Transform>("UI/PartyInventoryUI");
        worldUI.Music = Load<AudioClip>("Audio/World");
        // The world UI starts disabled, and the state output reports whether it has been switched
        // on.
        worldUI.enabled = false;

        GameObject town = Create("TownUI", "Town");
        TownUI townUI = Add<TownUI>(town);
        townUI.PartyInventoryUI = Load<Transform>("UI/Town/PartyInventoryUI");
        // Both town components start disabled, like the world UI.
        townUI.enabled = false;
        TownRenderer townRenderer = Add<TownRenderer>(town);
        townRenderer.DrawOrder = 10;
        townRenderer.Background = Load<Texture>("UI/Town/Background");
        townRenderer.enabled = false;

        GameObject dungeonObject = Create("Dungeon", "Untagged");
        AddDungeon(dungeonObject);

        GameObject adventure = Create("AdventureManager", "Adventure");
        BattleManager battle = Add<BattleManager>(adventure);
        battle.BattleItemMenu = Load<BattleItemUI>("UI/BattleItemMenu");
        battle.BattleSkillMenu = Load<BattleSkillUI>("UI/BattleSkillMenu");
        battle.DefaultWeapon = Load<Weapon>("Battle/DefaultWeapon");
        TurnManager turns = Add<TurnManager>(adventure);
        turns.Dialog = Load<UIDialog>("UI/AdventureDialog");
        turns.LevelUpDialog = Load<LevelUpDialogUI>("UI/LevelUpDialog");
        // The turn and mission managers start disabled.
        turns.enabled = false;
        Add<MissionManager>(adventure).enabled = false;

        // Activating in this order runs Awake and OnEnable object by object, so the root's
        // managers exist before the renderer, screens, dungeon and adventure objects wake.
        // Reordering changes what each Awake can find.
        foreach (GameObject go in new[] { root, worldRenderer, world, town, dungeonObject, adventure })
        {
            go.SetActive(true);
        }
    }

    // The dungeon randomizer's tool scene: a dungeon, a camera orbiting it and the randomizer with every dungeon style.
    public static void BuildRandomizer()
    {
        GameObject dungeon = Create("Dungeon", "Untagged");
        Dungeon built = AddDungeon(dungeon);
        // The dungeon does not take its settings from a style here.
        built.SettingsFromStyle = false;
        built.NumFloors = 2; // a boss floor needs a floor below it
        GameObject adventure = Create("AdventureManager", "Adventure");
        Add<TurnManager>(adventure).enabled = false;
        GameObject camera = Create("Main Camera", "MainCamera");
        Add<Camera>(camera);
        Add<CameraOrbiter>(camera).Distance = 8f;
        GameObject randomizer = Create("DungeonRandomizer", "Untagged");
        // Resources.LoadAll returns plain Objects, so each one is cast to DungeonStyle, giving
        // every style asset under DungeonStyles.
        Add<DungeonRandomizer>(randomizer).Styles = Array.ConvertAll(Resources.LoadAll("DungeonStyles", typeof(DungeonStyle)), o => (DungeonStyle)o);
        foreach (GameObject go in new[] { dungeon, adventure, camera, randomizer })
        {
            go.SetActive(true);
        }
    }

    // The intro's scene: the root object with GameUI, and the intro player from its prefab.
    public static IntroAnimationPlayer BuildIntro()
    {
        GameObject root = Create("Game", "Untagged");
        AddGameUI(root);
        // The root is activated first, so GameUI has woken before the intro prefab's components
        // wake.
        root.SetActive(true);
        // Instantiate copies the prefab's game object and returns the copied component, which is
        // cast back to IntroAnimationPlayer.
        return (IntroAnimationPlayer)UnityEngine.Object.Instantiate(Load<IntroAnimationPlayer>("Intro/IntroPlayer"));
    }

    // The dungeon with its inspector references and its grid.
    static Dungeon AddDungeon(GameObject go)
    {
        Dungeon dungeon = Add<Dungeon>(go);
        dungeon.PlayerSpawner = Load<Transform>("Dungeon/PlayerSpawner");
        dungeon.MonsterParty = Load<Transform>("Dungeon/MonsterParty");
        dungeon.BossMonsterParty = Load<Transform>("Dungeon/BossMonsterParty");
        dungeon.TreasureSmall = Load<Transform>("Dungeon/TreasureChestSm");
        dungeon.TreasureMedium = Load<Transform>("Dungeon/TreasureChestMd");
        dungeon.TreasureLarge = Load<Transform>("Dungeon/TreasureChestLg");
        dungeon.TombstoneTemplate = Load<Transform>("Dungeon/Tombstone");
        // The grid lives on the same object as the Dungeon; MapUI and the state output reach it
        // with GetComponent on the dungeon.
        Add<BlockGridManager>(go);
        return dungeon;
    }

    // GameUI with its inspector references, as the game's root object holds it.
    static void AddGameUI(GameObject root)
    {
        GameUI ui = Add<GameUI>(root);
        ui.IconTextures = Load<TextureAtlas>("UI/Icons");
        ui.ItemTextures = Load<TextureAtlas>("UI/Items");
        ui.PortraitAtlasTexture = Load<TextureAtlas>("UI/Portraits");
        ui.ButtonClick = Load<AudioClip>("Audio/Click");
        ui.UISkin = Load<GUISkin>("UI/Skin");
        ui.WhiteTexture = Load<Texture>("UI/White");
        ui.DamageText = Load<Transform>("UI/DamageText");
    }

    static GameObject Create(string name, string tag)
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        // The object is made inactive before any component is added, so Awake waits until the
        // builder activates it.
        go.SetActive(false);
        return go;
    }

    // A scene component as Unity deserializes it: no public string, array or list field is left null.
    static T Add<T>(GameObject go) where T : Component
    {
        T c = go.AddComponent<T>();
        // This looks at every public instance field, inherited ones included. A field already set
        // by an initializer is kept; a null string becomes "", a null array becomes an empty array
        // of its element type, and a null List<T> becomes a new empty list.
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            Type t = f.FieldType;
            bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
            if (f.GetValue(c) == null && (t == typeof(string) || t.IsArray || list))
            {
                f.SetValue(c, t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t));
            }
        }
        return c;
    }

    static T Load<T>(string path) where T : UnityEngine.Object
    {
        // Resources.Load returns null for a missing asset, so a bad path leaves the reference null
        // rather than failing here.
        return (T)Resources.Load(path, typeof(T));
    }
}
