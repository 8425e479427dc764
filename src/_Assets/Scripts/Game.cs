/*
 * Holds the game's global static state: fame and fame level, the current world and inventory, the
 * active mode, and two sets of counters. Stats counts the current game and is replaced by NewGame
 * or LoadGame. UniverseStats is read once from PlayerPrefs and keeps running across games, and
 * every event helper bumps both sets. SetMode swaps the camera and enables or disables the
 * components on the World, Adventure and Town root objects, then broadcasts GameModeChanged to
 * every root object.
 */
using UnityEngine;

/// <summary>
/// Counters kept in PlayerPrefs; Read loads them only when the Stats marker key exists, so a fresh
/// install keeps zeros.
/// </summary>
public class GameStats
{
    public double TimePlayed;
    public int HerosRecruited;
    public int HerosKilled;
    public int QuestsCompleted;
    public int TreasureFound;
    public int MonstersKilled;

    public GameStats() { }

    public void Read()
    {
        if (PlayerPrefs.HasKey("Stats"))
        {
            // Play time is stored as whole hours, minutes and seconds, so fractions of a second
            // are lost on a round trip.
            System.TimeSpan ts = new System.TimeSpan(PlayerPrefs.GetInt("HoursPlayed"),
                PlayerPrefs.GetInt("MinutesPlayed"), PlayerPrefs.GetInt("SecondsPlayed"));
            TimePlayed = ts.TotalSeconds;
            HerosRecruited = PlayerPrefs.GetInt("NumHerosRecruited");
            HerosKilled = PlayerPrefs.GetInt("NumHeroDeaths");
            QuestsCompleted = PlayerPrefs.GetInt("NumQuestsCompleted");
            TreasureFound = PlayerPrefs.GetInt("NumTreasuresFound");
            MonstersKilled = PlayerPrefs.GetInt("NumMonstersKilled");
        }
    }

    public void Write()
    {
        // The marker key is what lets Read tell saved counters from missing ones.
        PlayerPrefs.SetInt("Stats", 1);

        System.TimeSpan ts = System.TimeSpan.FromSeconds(TimePlayed);
        // TotalHours is cast so that hours past one day are kept: 90061 seconds is stored as 25 h,
        // 1 min, 1 s.
        PlayerPrefs.SetInt("HoursPlayed", (int)ts.TotalHours);
        PlayerPrefs.SetInt("MinutesPlayed", ts.Minutes);
        PlayerPrefs.SetInt("SecondsPlayed", ts.Seconds);

        PlayerPrefs.SetInt("NumHerosRecruited", HerosRecruited);
        PlayerPrefs.SetInt("NumHeroDeaths", HerosKilled);
        PlayerPrefs.SetInt("NumQuestsCompleted", QuestsCompleted);
        PlayerPrefs.SetInt("NumTreasuresFound", TreasureFound);
        PlayerPrefs.SetInt("NumMonstersKilled", MonstersKilled);
    }
}
public class Game 
{
    // Stays constant - signifies ending of quest arc and new world
    public const int MaxQualityLevel = 4;

    // needed during game
    public static World World;
    public static PartyInventory Inventory;

    private static GameStats s_stats;
    private static GameStats s_universalStats;

    private Game() {}

    /// <summary>
    /// Fame is the progress within the current level, because AddFame subtracts each threshold as
    /// levels are gained.
    /// </summary>
    public static int Fame { get; private set; }
    public static int FameNextLv {
        get
        {
            // Level 0 needs 1000, level 1 needs 4000 and level 2 needs 9000.
            return (1 + FameLv) * (1 + FameLv) * 1000;
        }
    }
    public static int FameLv { get; private set; }

    public static void LoadGame(SaveData saveGame)
    {
        Fame = saveGame.Fame;
        FameLv = saveGame.FameLv;
        // The game counters come from the save, and UniverseStats is left as it is.
        s_stats = saveGame.GameStats;
    }

    public static GameStats Stats
    {
        get
        {
            // Created lazily, so counting works even before NewGame or LoadGame runs.
            if (null == s_stats)
                s_stats = new GameStats();
            return s_stats;
        }
    }
    public static GameStats UniverseStats
    {
        get
        {
            if (null == s_universalStats)
            {
                s_universalStats = new GameStats();
                // Loaded from PlayerPrefs on first access only.
                s_universalStats.Read();
            }
            return s_universalStats;
        }
    }

    public static void TimeElapsed(float seconds)
    {
        Stats.TimePlayed += seconds;
        UniverseStats.TimePlayed += seconds;
    }

    public static void HeroRecruited()
    {
        Stats.HerosRecruited++;
        UniverseStats.HerosRecruited++;
    }

    public static void HeroKilled()
    {
        Stats.HerosKilled++;
        UniverseStats.HerosKilled++;
    }
    
    public static void QuestComplete()
    {
        Stats.QuestsCompleted++;
        UniverseStats.QuestsCompleted++;
    }
    
    public static void TreasureFound()
    {
        Stats.TreasureFound++;
        UniverseStats.TreasureFound++;
    }
    
    public static void MonsterKilled()
    {
        Stats.MonstersKilled++;
        UniverseStats.MonstersKilled++;
    }
    
    public static void AddFame(int fame)
    {
        Fame += fame;
        // This is a loop so one large award can gain several levels. With 0 fame at level 0,
        // adding 6000 passes 1000 (level 1, 5000 left), then 4000 (level 2, 1000 left), then stops
        // below 9000.
        while (Fame >= FameNextLv)
        {
            Fame -= FameNextLv;
            FameLv++;
            MessageLog.AddMessage("This will attract better heroes.");
            MessageLog.AddMessage("Fame level is now " + FameLv);
            MessageLog.AddMessage("You have gained Fame!");
        }
    }

    // Game state 
    public static GameMode CurrentMode { get; private set; }

    public static void NewGame()
    {
        // Because CurrentMode is Start afterwards, a following SetMode to any playable mode passes
        // its same-mode check.
        CurrentMode = GameMode.Start;
        Fame = 0;
        FameLv = 0;
        World = new World();
		Inventory = new PartyInventory();
		QuestManager.CreateQuestManager();
        // Only the per-game counters reset; UniverseStats carries on.
        s_stats = new GameStats();
    }


    private static void EnableDisableComponent( MonoBehaviour c, bool enable )
    {
	    // BattleManager components are never toggled by mode changes, so they keep their current
	    // enabled state.
	    if( c is BattleManager )
		    return;

        c.enabled = enable;
    }



    // Game State
	// -----------------------------------------------------------------------
    public static void SetMode(GameMode mode)
    {
        // Setting the same mode again does nothing: no camera swap and no broadcast.
        if (CurrentMode == mode)
            return;

        // bit of a hack. but we want to destroy the camera so that we get the
        // right one at startup always!
        GameObject mainCamera = GameObject.FindWithTag("MainCamera");
        // The camera tagged MainCamera is destroyed, and the chosen mode camera is instantiated in
        // its place.
        if (mainCamera != null)
            Object.Destroy(mainCamera);

        CurrentMode = mode;

        // For now, we just enable/disable the components of our mode root objects
        bool enableWorld = false;
        bool enableAdventure = false;
        bool enableTown = false;

        // AdventureCamera is the default, so modes without a case below, such as Start, also get
        // the adventure camera.
        Camera cam = FlowController.Instance.AdventureCamera;
        switch (mode)
        {
            case GameMode.MainMenu:
                cam = FlowController.Instance.MainMenuCamera;
                break;
            case GameMode.Adventure:
                enableAdventure = true;
                cam = FlowController.Instance.AdventureCamera;
                break;
            case GameMode.World:
                enableWorld = true;
                cam = FlowController.Instance.WorldCamera;
                break;
            case GameMode.Town:
                enableTown = true;
                cam = FlowController.Instance.TownCamera;
                break;
        }

        GameObject.Instantiate(cam);


        // but I kind of need a special case because adventure mode uses lots of world to
        // support it.
		// fun times

		
		// instead we do fun recursive hack.
        Object[] gameObjects = GameObject.FindSceneObjectsOfType(typeof(GameObject));
        foreach (GameObject go in gameObjects)
        {
            // Only root objects tagged World, Adventure or Town are touched, and only the
            // MonoBehaviours on the root itself, not on its children. Each root is enabled only
            // for its own mode, so in MainMenu all three are off.
            if (null == go.transform.parent)
            {
                if (go.CompareTag("World"))
                {
                    MonoBehaviour[] monos = go.GetComponents<MonoBehaviour>();
                    System.Array.ForEach(monos, delegate(MonoBehaviour c) { EnableDisableComponent(c, enableWorld); } );
                }
                else if (go.CompareTag("Adventure"))
                {
                    MonoBehaviour[] monos = go.GetComponents<MonoBehaviour>();
                    System.Array.ForEach(monos, delegate(MonoBehaviour c) { EnableDisableComponent(c, enableAdventure); });
                }
                else if (go.CompareTag("Town"))
                {
                    MonoBehaviour[] monos = go.GetComponents<MonoBehaviour>();
                    System.Array.ForEach(monos, delegate(MonoBehaviour c) { EnableDisableComponent(c, enableTown); });
                }
            }
        }

        // Sent after the components are toggled, so receivers already see the new CurrentMode.
        BroadcastMessage("GameModeChanged");
    }

    public static void BroadcastMessage(string msg)
    {
        Object[] gameObjects = GameObject.FindSceneObjectsOfType(typeof(GameObject));
        foreach (GameObject go in gameObjects)
        {
            if (null == go.transform.parent)
            {
                // Each root broadcasts to itself and its descendants, and having no receiver is
                // not an error.
                go.BroadcastMessage(msg, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
