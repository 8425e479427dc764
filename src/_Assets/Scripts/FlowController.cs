/*
 * Persistent singleton that drives the game's top-level flow. It survives scene loads, counts play
 * time outside the main menu, crossfades looping music between two audio sources, and starts
 * either a new game or a saved one. Awake must run before anything uses Instance or PlayMusic,
 * because it creates the audio sources and the random world settings that a new game is generated
 * from.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class FlowController : MonoBehaviour
{
    public AnimatedTextureAtlas WorldTextures;

    public Camera MainMenuCamera;
    public Camera AdventureCamera;
    public Camera TownCamera;
    public Camera WorldCamera;

    public GameWorldSettings WorldSettings;

    // State
    int m_currentSource = -1;
    /// <summary>
    /// m_currentSource is the audible source and m_nextSource is the one fading in; -1 means none,
    /// and m_nextSource returns to -1 when a fade completes.
    /// </summary>
    int m_nextSource = -1;

    private AudioSource[] m_audioSources;

    public bool LoadGame;
    public int SaveSlot = -1;

    // Singleton implemenetation
    public static FlowController Instance { get; private set; }


    void Awake()
    {
        // A second copy destroys itself, so the first instance and its settings stay in charge
        // after scene loads.
        if (null != Instance)
            Destroy(gameObject);
        else 
        {
            //global pref
            Instance = this;

            if (PlayerPrefs.HasKey("Volume"))
            {
                // The stored volume is applied globally through AudioListener.
                AudioListener.volume = PlayerPrefs.GetFloat("Volume");
            }

            // setup  multi-channel music so we can 
            // fade from one to another
            m_audioSources = new AudioSource[2];
            m_audioSources[0] = gameObject.AddComponent<AudioSource>();
            m_audioSources[1] = gameObject.AddComponent<AudioSource>();
            m_currentSource = -1;

            // TEsting custom world settings
            WorldSettings = new GameWorldSettings();
            // Each launch gets a random world Id, which StartGame later logs with the game event.
            WorldSettings.Id = Random.Range(0, System.Int32.MaxValue);
            WorldSettings.WorldSize = GameWorldSize.Small;

            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        GameObject txtVersion = GameObject.Find("Text Version");
        if (null != txtVersion)
        {
            txtVersion.GetComponent<TextMesh>().text = "Version " + GetComponent<GoogleAnalytics>().AppVersion;
        }
        
        
        GoogleAnalytics.LogEvent("launch");

        WorldObjectType.BindToTileset(WorldTextures);
    }

    void Update()
    {
        if (Game.CurrentMode != GameMode.MainMenu)
        {
            Game.TimeElapsed(Time.deltaTime);
        }
    }

    public void PlayMusic(AudioClip music)
    {
        Debug.Log("Play Clip " + music);
        Debug.Log("CUR " + m_currentSource + " NXT " + m_nextSource);
        // A new target is picked only when no fade is running: the other source, or source 0 the
        // first time. A call made during a fade reuses the source that is fading in and replaces
        // its clip.
        if (m_nextSource == -1)
        {
            if (m_currentSource != -1)
            {
                m_nextSource = (m_currentSource + 1) % 2;
            }
            else
                m_nextSource = 0;
        }
        Debug.Log("CUR " + m_currentSource + " NXT " + m_nextSource);
        m_audioSources[m_nextSource].clip = music;
        m_audioSources[m_nextSource].loop = true;
        m_audioSources[m_nextSource].volume = 0.0f;
        m_audioSources[m_nextSource].Play();
        // At rate 5 the timer reaches 1 after about 0.2 seconds of frames.
        StartCoroutine("FadeMusic", 5f); // 5 unit per seconds   
    }

    IEnumerator FadeMusic(float fadeRate)
    {
        float timer = 0.0f;
        while (timer < 1.0f)
        {
            // timer runs from 0 to 1 while the old source fades down and the new one fades up; at
            // timer 0.4 the volumes are 0.6 and 0.4.
            timer = Mathf.Clamp01(timer + Time.deltaTime * fadeRate);
            if (m_currentSource != -1)
            {
                m_audioSources[m_currentSource].volume = 1f - timer;
            }
            m_audioSources[m_nextSource].volume = timer;
            yield return null;
        }
        // Swapping roles at the end lets the next PlayMusic call pick the other source.
        m_currentSource = m_nextSource;
        m_nextSource = -1;
        StopCoroutine("FadeMusic");
    }

    [ContextMenu("Erase Save Games")]
    public void EraseSaveGames()
    {
        PlayerPrefs.DeleteKey("LastSave");
	    PlayerPrefs.DeleteKey( "LastSaveSlot" );
    }

    [ContextMenu("New Game")]
    public void NewGame()
    {
        LoadGame = false;
        StartGame();
    }

    public void StartGame()
    {
        // LoadGame and SaveSlot must be set before this call. A new game instead resets Game
        // state, generates the world from WorldSettings and switches to world mode.
        if (LoadGame)
        {
            SaveLoadXml.LoadGame(SaveSlot);
        }
        else
        {
            Game.NewGame();
            Game.World.Generate(WorldSettings, WorldTextures);
            Game.SetMode(GameMode.World);
        }
        // Logged only when a world exists, because the Id comes from the world's generation
        // settings.
        if (Game.World != null)
            GoogleAnalytics.LogEvent("game", LoadGame ? "load" : "new", Game.World.GenerationSettings.Id.ToString());
    }
}
