/*
 * Provides a static immediate-mode GUI toolkit for a fixed 320×240 virtual screen that is scaled
 * by a whole-number factor and centered in the real window. The first GameUI component to wake
 * stores its atlases, skin and white texture in static fields. Update then recomputes the scale,
 * offset and GUI matrix every frame. Callers run Setup at the start of their OnGUI code, then draw
 * portraits, bars, buttons, labels and dialogs through helpers that read MousePosition, which maps
 * the real mouse back into game units relative to the current group. Input helpers consume the
 * current event when they report it, so later controls in the same pass do not react to it again.
 */
using System;
using System.Linq;
using UnityEngine;

public class GameUI : MonoBehaviour
{
    /// <summary>
    /// Virtual screen size in game units; all layout here is in these units, and GUI.matrix scales
    /// them up to real pixels.
    /// </summary>
    public const float ScreenWidth = 320;
    public const float ScreenHeight = 240;

    public enum DialogResult
    {
        Ok,
        Cancel,
    }

    /// <summary>
    /// Each value before Count indexes s_iconIndices, which InitTexture fills with an atlas entry
    /// index for every one of them.
    /// </summary>
    public enum IconTypes
    {
        Button,
        Ok,
        Cancel,
        Population,
        Gold,
        Wood,
        Stone,
        Crystal,
        Up,
        Right,
        Down,
        Left,
        LeftTurn,
        RightTurn,
        Map,
        Hourglass,
        Move,
        World,
        Settings,
        Swap,
        Save,
        Load,
        Bug,
        Attack,
        Skill,
        Item,
        Equipment,
        Plus,
        Minus,
        PlusDisabled,
        MinusDisabled,
        /// <summary>
        /// Count is the array size for s_iconIndices, so new icons must be added above it and
        /// mapped in InitTexture.
        /// </summary>
        Count,
        /// <summary>
        /// Invalid is checked only by Button(x, y, icon, options), which draws a disabled, empty
        /// text button instead of indexing the icon table.
        /// </summary>
        Invalid = -1,
    }

    public TextureAtlas IconTextures;
    public TextureAtlas ItemTextures;
    public TextureAtlas PortraitAtlasTexture;
    public AudioClip ButtonClick;
    public GUISkin UISkin;
    public Texture WhiteTexture;
    public Transform DamageText;

    #region Portrait
    public Color PortraitActiveTintFG;
    public Color PortraitInactiveTintFG;
    public Color PortraitDeadTintFG;

    public Color PortraitActiveTintBG;
    public Color PortraitInactiveTintBG;
    public Color PortraitDeadTintBG;
    #endregion

    /// <summary>
    /// Set by the first GameUI to run Awake; PortraitAtlas, Click and CreateDamageText read fields
    /// through it, so they need that Awake to have run.
    /// </summary>
    private static GameUI Instance;
    private static Texture s_WhiteTexture;
    private static TextureAtlas s_itemTexture;
    private static TextureAtlas s_iconTexture;
    /// <summary>
    /// Maps (int)IconTypes to an entry index in s_iconTexture; filled once by InitTexture.
    /// </summary>
    private static int[] s_iconIndices;
    private static GUISkin s_uiSkin;
    /// <summary>
    /// Origin of the group currently opened through BeginGroup, subtracted from the mouse so hit
    /// tests work in group-local coordinates.
    /// </summary>
    private static Rect s_groupRect = new Rect(0, 0, ScreenWidth, ScreenHeight);

    /// <summary>
    /// Indexed by (int)DamageTypes in CreateDamageText, so its order and length must match that
    /// enum.
    /// </summary>
    private static Color32[] DamageTypeColor = new Color32[]
    {
        new Color32( 0xff, 0xff, 0xff, 0xff),
        new Color32( 0xff, 0x32, 0x28, 0xff),
        new Color32( 0xA3, 0xBB, 0xff, 0xff),
        new Color32( 0x8E, 0xff, 0xF1, 0xff),
        new Color32( 0xAF, 0x82, 0x3a, 0xff),
        new Color32( 0xff, 0xff, 0x46, 0xff),
        new Color32( 0x93, 0x3A, 0xff, 0xff),
    };

    /// <summary>
    /// Whole-number scale from game units to screen pixels; Awake sets a first value and Update
    /// keeps it current.
    /// </summary>
    private static float s_uiScale = 1.0f;
    /// <summary>
    /// Pixel offset that centers the scaled 320×240 area in the window; it is used both in the GUI
    /// matrix and when mapping the mouse back.
    /// </summary>
    private static Vector3 s_uiOffset = Vector3.zero;
    private static Matrix4x4 s_uiTransform = Matrix4x4.identity;

    /// <summary>
    /// Keeps one GameUI: the first instance fills the static data, and any later instance destroys
    /// its own game object so the statics stay bound to the first.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            // Initialize the static data
            InitTexture(IconTextures, ItemTextures);

            s_WhiteTexture = WhiteTexture;
            s_uiSkin = UISkin;

            Instance = this;

            // Largest whole factor at which 320×240 fits the window, e.g. a 1280×720 window gives
            // min(4, 3) = 3.
            s_uiScale = Mathf.Floor(Mathf.Min(Screen.width / ScreenWidth, Screen.height / ScreenHeight));

            Debug.Log("UI SCALE " + s_uiScale);

            // HACK
            DamageText.GetComponent<TextMesh>().font.material.mainTexture.filterMode = FilterMode.Point;
        }
        else
        {
            DestroyObject(this.gameObject);
        }
    }

    /// <summary>
    /// Recomputes scale and centering each frame so a window resize takes effect. Worked example at
    /// 1280×720: horiz 4, vert 3, TargetScale 3; NewWidth = 960/1280 = 0.75 so xPosition =
    /// floor(0.125 × 1280) = 160; NewHeight = 720/720 = 1 so yPosition = 0.
    /// </summary>
    public void Update()
    {
        // Integer division floors the ratio, matching the Mathf.Floor used in Awake.
        int horiz = Screen.width / (int)ScreenWidth;
        int vert = Screen.height / (int)ScreenHeight;
        int TargetScale = Mathf.Min(horiz, vert);

        // Fraction of the real width the scaled UI covers; the leftover (1 − fraction) is split
        // evenly to both sides below.
        float NewWidth = ScreenWidth * TargetScale / Screen.width;
        float NewHeight = ScreenHeight * TargetScale / Screen.height;

        float xPosition = Mathf.Floor(((1 - NewWidth) * 0.5f) * Screen.width);
        float yPosition = Mathf.Floor(((1 - NewHeight) * 0.5f) * Screen.height);

        s_uiScale = TargetScale;
        s_uiOffset = new Vector3(xPosition, yPosition, 0);

        // Translate-then-scale matrix that Setup assigns to GUI.matrix, so a control at (0,0)
        // lands at the offset corner.
        s_uiTransform = Matrix4x4.TRS(s_uiOffset, Quaternion.identity, new Vector3(s_uiScale, s_uiScale, 1));
    }

    // Singleton accessors
    public static Texture White
    {
        get
        {
            return s_WhiteTexture;
        }
    }

    public static TextureAtlas PortraitAtlas
    {
        get
        {
            // Reads through Instance, so it fails until a GameUI has run Awake.
            return Instance.PortraitAtlasTexture;
        }
    }

    public static TextureAtlas ItemIcons
    {
        get
        {
            return s_itemTexture;
        }
    }

    public static TextureAtlas Icons
    {
        get
        {
            return s_iconTexture;
        }
    }

    /// <summary>
    /// Opens a GUI group and records its rect so MousePosition and ToGame can convert between
    /// group-local and game coordinates; pair every call with EndGroup.
    /// </summary>
    public static void BeginGroup(Rect gr)
    {
        s_groupRect = gr;
        GUI.BeginGroup(gr);
    }

    public static void EndGroup()
    {
        // Restores the full-screen rect, not an enclosing group, so only one level of group is
        // tracked.
        s_groupRect = new Rect(0, 0, ScreenWidth, ScreenHeight);
        GUI.EndGroup();
    }

    public static TextureAtlasEntry FindIcon(IconTypes icon)
    {
        // Looks up the icon's atlas index from the table built by InitTexture.
        return s_iconTexture.Entries[s_iconIndices[(int)icon]];
    }

    /// <summary>
    /// Builds the IconTypes-to-atlas-entry table by name lookup; every enum value before Count gets
    /// a slot here, and any unassigned slot would stay 0.
    /// </summary>
    public static void InitTexture(TextureAtlas icons, TextureAtlas items)
    {
        s_iconTexture = icons;
        s_itemTexture = items;
        s_iconIndices = new int[(int)IconTypes.Count];
        s_iconIndices[(int)IconTypes.Button] = s_iconTexture.FindIndex("button");
        s_iconIndices[(int)IconTypes.Population] = s_iconTexture.FindIndex("population");
        s_iconIndices[(int)IconTypes.Gold] = s_iconTexture.FindIndex("gold");
        s_iconIndices[(int)IconTypes.Wood] = s_iconTexture.FindIndex("wood");
        s_iconIndices[(int)IconTypes.Stone] = s_iconTexture.FindIndex("stone");
        // The Crystal icon uses the atlas entry named "gems".
        s_iconIndices[(int)IconTypes.Crystal] = s_iconTexture.FindIndex("gems");
        s_iconIndices[(int)IconTypes.Ok] = s_iconTexture.FindIndex("ok");
        s_iconIndices[(int)IconTypes.Cancel] = s_iconTexture.FindIndex("cancel");
        s_iconIndices[(int)IconTypes.Up] = s_iconTexture.FindIndex("up");
        s_iconIndices[(int)IconTypes.Right] = s_iconTexture.FindIndex("right");
        s_iconIndices[(int)IconTypes.RightTurn] = s_iconTexture.FindIndex("right_turn");
        s_iconIndices[(int)IconTypes.Down] = s_iconTexture.FindIndex("down");
        s_iconIndices[(int)IconTypes.Left] = s_iconTexture.FindIndex("left");
        s_iconIndices[(int)IconTypes.LeftTurn] = s_iconTexture.FindIndex("left_turn");
        s_iconIndices[(int)IconTypes.Map] = s_iconTexture.FindIndex("map");
        // Hourglass uses the atlas entry named "wait".
        s_iconIndices[(int)IconTypes.Hourglass] = s_iconTexture.FindIndex("wait");
        s_iconIndices[(int)IconTypes.Move] = s_iconTexture.FindIndex("move");
        s_iconIndices[(int)IconTypes.World] = s_iconTexture.FindIndex("world");
        s_iconIndices[(int)IconTypes.Settings] = s_iconTexture.FindIndex("settings");
        s_iconIndices[(int)IconTypes.Swap] = s_iconTexture.FindIndex("swap");
        s_iconIndices[(int)IconTypes.Save] = s_iconTexture.FindIndex("save");
        s_iconIndices[(int)IconTypes.Load] = s_iconTexture.FindIndex("load");
        s_iconIndices[(int)IconTypes.Bug] = s_iconTexture.FindIndex("bug");

        s_iconIndices[(int)IconTypes.Plus] = s_iconTexture.FindIndex("plus");
        s_iconIndices[(int)IconTypes.Minus] = s_iconTexture.FindIndex("minus");
        s_iconIndices[(int)IconTypes.PlusDisabled] = s_iconTexture.FindIndex("plus_disabled");
        s_iconIndices[(int)IconTypes.MinusDisabled] = s_iconTexture.FindIndex("minus_disabled");
        s_iconIndices[(int)IconTypes.Attack] = s_iconTexture.FindIndex("attack");
        s_iconIndices[(int)IconTypes.Skill] = s_iconTexture.FindIndex("skill");
        s_iconIndices[(int)IconTypes.Item] = s_iconTexture.FindIndex("item");
        s_iconIndices[(int)IconTypes.Equipment] = s_iconTexture.FindIndex("equipment");
    }

    #region Profile
    /// <summary>
    /// Fixed sizes in game units for portrait drawing; ProfileWidth and ProfileHeight size the
    /// whole DrawProfile area.
    /// </summary>
    public static float ProfileImageWidth
    {
        get
        {
            return 40;
        }
    }

    public static float ProfileImageHeight
    {
        get
        {
            return 40;
        }
    }

    public static float ProfileWidth
    {
        get
        {
            return 40;
        }
    }

    public static float ProfileHeight
    {
        get
        {
            return 40;
        }
    }

    public static float ProfilePadding
    {
        get
        {
            return 4;
        }
    }

    public static float BattleProfileWidth
    {
        get
        {
            return ProfileImageWidth;
        }
    }

    /// <summary>
    /// A battle profile is the 40-unit portrait plus 20 units below it that DrawBattleProfile
    /// splits into the HP and MP bars.
    /// </summary>
    public static float BattleProfileHeight
    {
        get
        {
            return ProfileImageHeight + 20;
        }
    }

    public static float Scale
    {
        get
        {
            return s_uiScale;
        }
    }
    #endregion

    #region General UI

    /// <summary>
    /// Mouse position in game units relative to the current group, floored to whole units so hit
    /// tests line up with the pixel grid.
    /// </summary>
    public static Vector2 MousePosition
    {
        get
        {
            Vector2 pos = RealScreenToGame(Input.mousePosition);

            return new Vector2(Mathf.Floor(pos.x) - s_groupRect.x, Mathf.Floor(pos.y) - s_groupRect.y);
        }
    }

    /// <summary>
    /// Inverse of the group subtraction in MousePosition: adds the group origin to a group-local
    /// rect, giving full-screen game coordinates.
    /// </summary>
    public static Rect ToGame(Rect r)
    {
        return new Rect(r.x + s_groupRect.x, r.y + s_groupRect.y, r.width, r.height );
    }

    /// <summary>
    /// Maps real screen pixels (Input.mousePosition, origin bottom-left) to game units (origin
    /// top-left). Example with offset (160,0) and scale 3: (640,360) becomes (480,360), then
    /// (160,120), then y flips to 240 − 120 = 120.
    /// </summary>
    public static Vector3 RealScreenToGame(Vector3 pos)
    {
        Vector3 gamePos = pos - s_uiOffset;
        gamePos /= Scale;
        gamePos.y = ScreenHeight - gamePos.y;

        return gamePos;
    }

    private const float s_profileImageWidth = 40;
    private const float s_profileImageHeight = 40;

    /// <summary>
    /// Default button size in game units; Button overloads, dialogs and ShowDialog spacing are
    /// built from these values.
    /// </summary>
    public static float ButtonWidth
    {
        get
        {
            return 9*4;
        }
    }

    public static float ButtonHeight
    {
        get
        {
            return 9*4;
        }
    }

    public static float ButtonSpacing
    {
        get
        {
            return 4;
        }
    }

    /// <summary>
    /// Vertical space reserved for the dialog title above its text area.
    /// </summary>
    private static float LabelSpacing
    {
        get
        {
            return 4 * 4;
        }
    }

    /// <summary>
    /// Call at the start of each OnGUI pass, before drawing, so controls laid out in 320×240 units
    /// are scaled and centered and use the game skin.
    /// </summary>
    public static void Setup()
    {
        GUI.matrix = s_uiTransform;
        GUI.skin = s_uiSkin;
    }

    public static void Click()
    {
        // Reads the first instance's audio source and click clip, so it needs that instance to
        // still exist.
        Instance.audio.PlayOneShot(Instance.ButtonClick);
    }

    public static bool DrawProfile(Character c, float x, float y)
    {
        return DrawProfile(c, x, y, ProfileButtonMode.Normal, true);
    }

    public static bool DrawProfile(Character c, float x, float y, ProfileButtonMode buttonMode)
    {
        return DrawProfile(c, x, y, buttonMode, true);
    }

    /// <summary>
    /// Draw a character's portrait and optional name + class and level.
    /// </summary>
    public static bool DrawProfile(Character c, float x, float y, ProfileButtonMode buttonMode, bool enabled)
    {
        return DrawProfile(c, x, y, buttonMode, enabled, null);
    }

    /// <summary>
    /// Returns true only on a click. A null character draws either a clickable blank button (Empty
    /// flag set and enabled) or a plain box. Otherwise it draws a tinted background (class
    /// background, or the bg icon entry when given) and the portrait, and shows a tooltip on hover.
    /// </summary>
    public static bool DrawProfile(Character c, float x, float y, ProfileButtonMode buttonMode, bool enabled, TextureAtlasEntry bg)
    {
        Rect profileArea = new Rect(x, y, GameUI.ProfileWidth, GameUI.ProfileHeight);

        if (c == null)
        {
            // Both conditions are needed for a clickable empty slot; a disabled slot with Empty
            // set still draws as a plain box.
            if ((buttonMode & ProfileButtonMode.Empty) == ProfileButtonMode.Empty && enabled)
            {
                if (GUI.Button(profileArea, string.Empty))
                {
                    Click();
                    return true;
                }
            }
            else
            {
                GUI.Box(profileArea, string.Empty);
            }
            return false;
        }

        if ( enabled == false || (buttonMode & ProfileButtonMode.Darkened) == ProfileButtonMode.Darkened)
        {
            // This tint stays in effect for the portrait too, unless DarkenedFG replaces it below.
            GUI.color = Instance.PortraitInactiveTintBG;
        }

        if (((buttonMode & ProfileButtonMode.NoText) != ProfileButtonMode.NoText) && profileArea.Contains(MousePosition))
        {
            // A character with class name "None" shows only its name in the tooltip, without
            // level, HP or MP.
            if (c.ClassName != "None")
            {
                ToolTipUI.SetToolTip(profileArea, c.Name + "\n" + c.ClassName + " Lv " + c.Level + "\nHP " + c.Stats.HP + "/" + c.Stats.MaxHP + "\nMP " + c.Stats.MP + "/" + c.Stats.MaxMP);
            }
            else
            {
                ToolTipUI.SetToolTip(profileArea, c.Name);
            }
        }

        if (bg == null)
        {
            // The background and the portrait texture are created on first use and cached on the
            // character, so later frames reuse them.
            if (c.PortraitBackground == null)
            {
                c.PortraitBackground = PortraitGenerator.GetBackground(c.Class);
            }

            GUI.DrawTextureWithTexCoords(profileArea, PortraitAtlas.Texture, c.PortraitBackground.UvRect);
        }
        else
        {
            // A caller-supplied background comes from the icon atlas, not the portrait atlas.
            GUI.DrawTextureWithTexCoords(profileArea, GameUI.Icons.Texture, bg.UvRect);
        }

        if ((buttonMode & ProfileButtonMode.DarkenedFG) == ProfileButtonMode.DarkenedFG)
        {
            GUI.color = Instance.PortraitInactiveTintFG;
        }

        if (c.PortraitTexture == null)
        {
            c.PortraitTexture = PortraitGenerator.GeneratePortrait(c.Portrait);
        }

        GUI.DrawTexture(profileArea, c.PortraitTexture);

        bool clicked = false;
        // Clicks need the Normal flag, enabled, a hover and a left mouse-up; GetMouseButtonUp
        // consumes that event, so only the first matching control in the pass sees it.
        if ((buttonMode & ProfileButtonMode.Normal) == ProfileButtonMode.Normal &&
            enabled == true &&
            profileArea.Contains(MousePosition) &&
            GameUI.GetMouseButtonUp(0))
        {
            Click();
            clicked = true;
        }

        // Resets the tint so later GUI drawing is not darkened.
        GUI.color = Color.white;
        return clicked;
    }

    /// <summary>
    /// Splits area horizontally at percent (clamped to 0..1): e.g. width 40 at 0.3 gives a 12-unit
    /// full part and a 28-unit empty part starting at x + 12. Leaves GUI.color set to emptyColor,
    /// so callers reset it.
    /// </summary>
    public static void DrawPercentBar(float percent, Color fullColor, Color emptyColor, Rect area)
    {
        percent = Mathf.Clamp01(percent);

        // Start with the fullSize area
        Rect fullArea = area;
        fullArea.width *= percent;

        GUI.color = fullColor;
        GUI.DrawTexture(fullArea, s_WhiteTexture);


        Rect emptyArea = area;
        emptyArea.width = area.width - fullArea.width;
        emptyArea.x = fullArea.xMax;

        GUI.color = emptyColor;
        GUI.DrawTexture(emptyArea, s_WhiteTexture);
    }

    /// <summary>
    /// Draws a portrait with HP and MP bars beneath and returns true when a selectable profile is
    /// clicked. Tints are chosen in order, with later checks overriding earlier ones, so a dead or
    /// unselectable character always ends with the dead foreground tint.
    /// </summary>
    public static bool DrawBattleProfile(Character c, float x, float y, bool selectable)
    {
        Rect profileArea = new Rect(x, y, GameUI.BattleProfileWidth, GameUI.BattleProfileHeight);

        if (c == null)
        {
            return false;
        }

        // Background tint: inactive by default, active for the active selectable character,
        // otherwise dead when not alive.
        GUI.color = Instance.PortraitInactiveTintBG;
        if (c.Active && selectable)
        {
            GUI.color = Instance.PortraitActiveTintBG;
        }
        else if (c.Status != CreatureStatus.Alive)
        {
            GUI.color = Instance.PortraitDeadTintBG;
        }

        Rect portraitArea = new Rect(x, y, ProfileImageWidth, ProfileImageHeight);

        // The tooltip covers the whole profile including bars and is shown even when not
        // selectable.
        if (profileArea.Contains(MousePosition))
        {
            ToolTipUI.SetToolTip(profileArea, c.Name + "\n" + c.ClassName + " Lv " + c.Level + "\nHP " + c.Stats.HP + "/" + c.Stats.MaxHP + "\nMP " + c.Stats.MP + "/" + c.Stats.MaxMP);
        }

        if (c.PortraitBackground == null)
        {
            c.PortraitBackground = PortraitGenerator.GetBackground(c.Class);
        }

        GUI.DrawTextureWithTexCoords(portraitArea, PortraitAtlas.Texture, c.PortraitBackground.UvRect);

        GUI.color = Instance.PortraitInactiveTintFG;

        // Set only when hovered and selectable; the click check below depends on it.
        bool inProfile = false;
        if (profileArea.Contains(MousePosition) && selectable)
        {
            GUI.color = Instance.PortraitActiveTintFG;
            inProfile = true;
        }
        else if (c.Active && selectable)
        {
            GUI.color = Instance.PortraitActiveTintFG;
        }

        // Applied last so it overrides the hover and active tints.
        if (c.Status != CreatureStatus.Alive || !selectable)
        {
            GUI.color = Instance.PortraitDeadTintFG;
        }

        if (c.PortraitTexture == null)
        {
            c.PortraitTexture = PortraitGenerator.GeneratePortrait(c.Portrait);
        }

        GUI.DrawTexture(portraitArea, c.PortraitTexture);

        bool clicked = false;
        // The left mouse-up is consumed only when it would count as a click on this profile.
        if (selectable && inProfile && GameUI.GetMouseButtonUp(0))
        {
            Click();
            clicked = true;
        }

        // Draw health and mana bars
        float barHeight = (BattleProfileHeight - ProfileImageHeight) * 0.5f;
        Color HPFull = new Color(1.0f, 0.1f, 0.1f);
        Color HPEmpty = new Color(0.2f, 0.05f, 0.05f);

        // At or below a quarter of max HP the bar color pulses toward the empty color; Clamp01 of
        // the sine keeps it at full color for the negative half of each cycle.
        if ((float)c.Stats.HP / (float)c.Stats.MaxHP <= 0.25f)
        {
            float percent = Mathf.Clamp01( Mathf.Sin( Time.time * 4.0f ) );
            HPFull = Color.Lerp(HPFull, HPEmpty, percent);
        }

        DrawPercentBar((float)c.Stats.HP / (float)c.Stats.MaxHP, HPFull, HPEmpty, new Rect(x, y + ProfileImageHeight, BattleProfileWidth, barHeight));

        // Characters with no max MP get an empty bar instead of a division by zero.
        DrawPercentBar(c.Stats.MaxMP > 0 ? (float)c.Stats.MP / (float)c.Stats.MaxMP : 0.0f, new Color(0.1f, 0.1f, 1.0f), new Color(0.05f, 0.05f, 0.2f), new Rect(x, y + ProfileImageHeight + barHeight, BattleProfileWidth, barHeight));

        GUI.color = Color.white;
        GUI.contentColor = Color.white;

        return clicked;
    }
    #endregion

    public static DialogResult ShowPartySelection(out Party party)
    {
        party = null;

        return DialogResult.Ok;
    }

    /// <summary>
    /// Must be called from OnGUI code, since it reads Event.current; a matching key-down is
    /// consumed so it is reported once per pass.
    /// </summary>
    public static bool KeyPressed(KeyCode key)
    {
        if (Event.current.isKey && Event.current.type == EventType.keyDown && key == Event.current.keyCode)
        {
            Event.current.Use();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Event-based rather than Input-based, so it only works during OnGUI, and it consumes the
    /// event when it matches the button.
    /// </summary>
    public static bool GetMouseButtonUp(int button)
    {
        if (Event.current.type == EventType.MouseUp && Event.current.button == button)
        {
            Event.current.Use();
            return true;
        }
        return false;
    }

    public static bool GetMouseButtonDown(int button)
    {
        if (Event.current.type == EventType.MouseDown && Event.current.button == button)
        {
            Event.current.Use();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Draw a texture atlas entry horizontally aligned to the requested coordinate.
    /// </summary>
    public static void DrawTexture(TextureAtlas texture, int entry, float x, float y, TextAlignment halign)
    {
        TextureAtlasEntry tae = texture.Entries[entry];

        float NewX = x;
        float NewY = y;

        if (halign == TextAlignment.Right)
        {
            NewX -= tae.Rect.width;
        }
        else if (halign == TextAlignment.Center)
        {
            NewX -= tae.Rect.width / 2;
        }

        GUI.DrawTextureWithTexCoords(new Rect(NewX, NewY, tae.Rect.width, tae.Rect.height), texture.Texture, tae.UvRect);
    }

    public static void DrawTexture(TextureAtlas texture, int entry, float x, float y)
    {
        DrawTexture(texture, entry, x, y, TextAlignment.Left);
    }

    /// <summary>
    /// Draws the entry at its atlas pixel size times scale, anchored at its top-left corner.
    /// </summary>
    public static void DrawTextureScale(TextureAtlas texture, int entry, float x, float y, float scale)
    {
        TextureAtlasEntry tae = texture.Entries[entry];

        GUI.DrawTextureWithTexCoords(new Rect(x, y, tae.Rect.width * scale, tae.Rect.height * scale), texture.Texture, tae.UvRect);
    }

    /// <summary>
    /// Stretches the entry to exactly w×h regardless of its atlas size.
    /// </summary>
    public static void DrawTextureSize(TextureAtlas texture, int entry, float x, float y, int w, int h)
    {
        TextureAtlasEntry tae = texture.Entries[entry];

        GUI.DrawTextureWithTexCoords(new Rect(x, y, w, h), texture.Texture, tae.UvRect);
    }

    public static void ShowWorldResources()
    {
        // Anchors at the right edge of the screen, so the right-aligned icons and labels end at x
        // = 320.
        ShowWorldResources(Game.World.Resources, ScreenWidth, 0);
    }

    /// <summary>
    /// Icon ends at x and the amount's label ends 16 units further left, leaving room for the icon.
    /// </summary>
    public static void ShowWorldGold(TownResources resources, float x, float y)
    {
        float labelOffset = 16;
        float iconOffsetY = 0;

        DrawTexture(s_iconTexture, s_iconIndices[(int)IconTypes.Gold], x, y + iconOffsetY, TextAlignment.Right);
        Label(x - labelOffset, y, resources.Gold.ToString(), TextAlignment.Right);
    }

    /// <summary>
    /// Draws a right-aligned column of gold then crystal, 12 units apart.
    /// </summary>
    public static void ShowWorldResources(TownResources resources, float x, float y)
    {
        float lineHeight = 12;
        float labelOffset = 16;
        float iconOffsetY = 0;

        DrawTexture(s_iconTexture, s_iconIndices[(int)IconTypes.Gold], x, y + iconOffsetY, TextAlignment.Right);
        Label(x - labelOffset, y, resources.Gold.ToString(), TextAlignment.Right);
        y += lineHeight;

        DrawTexture(s_iconTexture, s_iconIndices[(int)IconTypes.Crystal], x, y + iconOffsetY, TextAlignment.Right);
        Label(x - labelOffset, y, resources.Crystal.ToString(), TextAlignment.Right);
        y += lineHeight;
    }

    public static UnityEngine.Rect CenterRect(float w, float h)
    {
        return CenterRect(w, h, ScreenWidth, ScreenHeight);
    }

    /// <summary>
    /// Places a w×h rect centered in a parentW×parentH space; e.g. 180×180 in 320×240 gives (70,
    /// 30).
    /// </summary>
    public static UnityEngine.Rect CenterRect(float w, float h, float parentW, float parentH)
    {
        return new UnityEngine.Rect((parentW - w) * 0.5f, (parentH - h) * 0.5f, w, h);
    }

    private static ButtonInfo CreateButtonInfo(string name, string toolTip, TextureAtlas atlas, int atlasEntry, KeyCode[] keys)
    {
        return new ButtonInfo()
        {
            Name = name,
            ToolInfo = toolTip,
            Atlas = atlas,
            AtlasEntry = atlasEntry,
            Keys = keys,
        };
    }

    /// <summary>
    /// KeyCode.None stores no key array, which Button treats as having no keyboard shortcut.
    /// </summary>
    private static ButtonInfo CreateButtonInfo(string name, string toolTip, TextureAtlas atlas, int atlasEntry, KeyCode key)
    {
        return new ButtonInfo()
        {
            Name = name,
            ToolInfo = toolTip,
            Atlas = atlas,
            AtlasEntry = atlasEntry,
            Keys = key == KeyCode.None ? null : new KeyCode[] { key },
        };
    }

    public static ButtonInfo CreateButtonInfo(string name, string tt)
    {
        // An AtlasEntry of -1 marks a text-only button, so Button draws Name instead of an icon.
        return CreateButtonInfo(name, tt, null, -1, KeyCode.None);
    }

    public static ButtonInfo CreateButtonInfo(string name, string tt, KeyCode key)
    {
        return CreateButtonInfo(name, tt, null, -1, key);
    }

    public static ButtonInfo CreateButtonInfo(TextureAtlas atlas, int atlasEntry, KeyCode key)
    {
        return CreateButtonInfo(string.Empty, string.Empty, atlas, atlasEntry, key);
    }

    public static ButtonInfo CreateButtonInfo(string tt, TextureAtlas atlas, string atlasEntry, KeyCode key)
    {
        // The index from FindIndex is stored as is; Button draws an icon only when it is not -1
        // and the atlas is set.
        int entryIndex = atlas.FindIndex(atlasEntry);

        return CreateButtonInfo(string.Empty, tt, atlas, entryIndex, key);
    }

    public static ButtonInfo CreateButtonInfo(string name, string tt, IconTypes icon, KeyCode key)
    {
        return CreateButtonInfo(name, tt, s_iconTexture, s_iconIndices[(int)icon], key);
    }

    /// <summary>
    /// Accepts several keys, any of which activates the button.
    /// </summary>
    public static ButtonInfo CreateButtonInfo(string name, string tt, IconTypes icon, params KeyCode[] keys)
    {
        return CreateButtonInfo(name, tt, s_iconTexture, s_iconIndices[(int)icon], keys);
    }

    public static ButtonInfo CreateButtonInfo(string tt, IconTypes icon, KeyCode key)
    {
        return CreateButtonInfo(string.Empty, tt, s_iconTexture, s_iconIndices[(int)icon], key);
    }

    public static ButtonInfo CreateButtonInfo(string tt, IconTypes icon)
    {
        return CreateButtonInfo(string.Empty, tt, s_iconTexture, s_iconIndices[(int)icon], KeyCode.None);
    }

    [Flags]
    public enum ButtonOptions
    {
        Normal = 0,
        Silent = 1 << 0, // Indicate the button does not produce a click sound
        Disabled = 1 << 1, // Indicates the button is not interactable
        Pulse = 1 << 2, // Indicates that the button should be flashing
    }

    /// <summary>
    /// Draws a ButtonWidth×ButtonHeight button showing the icon when one is set, else the name as
    /// text. Returns true on a mouse click or on key-down of one of info.Keys; a key activation
    /// plays no click sound. The tooltip is set on hover even when the button is disabled.
    /// </summary>
    public static bool Button(float x, float y, ButtonInfo info, ButtonOptions options)
    {
        Rect bounds = new Rect(x, y, ButtonWidth, ButtonHeight);

        bool clicked = false;

        bool disabled = (ButtonOptions.Disabled == (options & ButtonOptions.Disabled));
        string name = info.Name;

        if (info.Atlas != null && info.AtlasEntry != -1)
        {
            // The text is dropped when an icon is present so the label and the icon are not drawn
            // on top of each other.
            name = string.Empty;
        }

        if (disabled)
        {
            GUI.Box(bounds, name);
        }
        else
        {
            clicked = GUI.Button(bounds, name);
        }

        if (clicked)
        {
            if ((options & ButtonOptions.Silent) != ButtonOptions.Silent)
            {
                Click();
            }
        }

        Color iconColor = Color.gray;
        if (bounds.Contains(MousePosition))
        {
            ToolTipUI.SetToolTip(bounds, info.ToolInfo);
            if (!disabled)
            {
                iconColor = Color.white;
            }
        }

        // Pulsing scales alpha by (sin + 1) × 0.25 + 0.5, so it swings between 0.5 and 1.0 about
        // once every 1.26 seconds.
        bool pulse = !disabled && ((options & ButtonOptions.Pulse) == ButtonOptions.Pulse);

        if (pulse)
        {
            float f = 5;
            
            iconColor.a *= (Mathf.Sin(f * Time.time) + 1) * 0.25f + 0.5f;
        }

        GUI.color = iconColor;

        if (info.Atlas != null && info.AtlasEntry != -1)
        {
            Rect entryRect = info.Atlas.Entries[info.AtlasEntry].Rect;
            // Centers the icon at its atlas size inside the button bounds rather than stretching
            // it.
            Rect centeredRect = CenterRect(entryRect.width, entryRect.height, bounds.width, bounds.height);
            DrawTexture(info.Atlas, info.AtlasEntry, x + centeredRect.x, y + centeredRect.y);
        }

        // The key is checked after drawing and is consumed so only one button reacts per key
        // press.
        if (!disabled && info.Keys != null)
        {
            if (Event.current.isKey && Event.current.type == EventType.keyDown && info.Keys.Contains(Event.current.keyCode))
            {
                Event.current.Use();
                clicked = true;
            }
        }

        GUI.color = Color.white;
        return clicked;
    }

    /// <summary>
    /// Icon-only variant with no tooltip and no keyboard shortcut; the icon is gray unless hovered
    /// and enabled.
    /// </summary>
    public static bool Button(float x, float y, TextureAtlas textureAtlas, int entry, ButtonOptions options)
    {
        Rect r = new Rect(x, y, ButtonWidth, ButtonHeight);

        bool clicked = false;

        bool Disabled = (ButtonOptions.Disabled == (options & ButtonOptions.Disabled));

        if (Disabled)
        {
            GUI.Box(r, string.Empty);
        }
        else
        {
            clicked = GUI.Button(r, string.Empty);
        }

        if (clicked)
        {
            if ((options & ButtonOptions.Silent) != ButtonOptions.Silent)
            {
                Click();
            }
        }

        Color iconColor = Color.gray;
        if (r.Contains(MousePosition) && !Disabled)
        {
            iconColor = Color.white;
        }

        bool pulse = !Disabled && ((options & ButtonOptions.Pulse) == ButtonOptions.Pulse);

        if (pulse)
        {
            float f = 5;

            iconColor.a *= (Mathf.Sin(f * Time.time) + 1) * 0.25f + 0.5f;
        }

        GUI.color = iconColor;

        Rect entryRect = textureAtlas.Entries[entry].Rect;
        Rect centeredRect = CenterRect(entryRect.width, entryRect.height, r.width, r.height);
        DrawTexture(textureAtlas, entry, x + centeredRect.x, y + centeredRect.y);
        GUI.color = Color.white;

        return clicked;
    }

    public static bool Button(float x, float y, TextureAtlas textureAtlas, int entry)
    {
        return Button(x, y, textureAtlas, entry, ButtonOptions.Normal);
    }

    public static bool Button(float x, float y, IconTypes icon)
    {
        return Button(x, y, s_iconTexture, s_iconIndices[(int)icon]);
    }

    public static bool Button(float x, float y, IconTypes icon, ButtonOptions options)
    {
        if (icon == IconTypes.Invalid)
        {
            // An Invalid icon is drawn as a disabled, empty text button and is never clickable.
            return Button(x, y, string.Empty, false);
        }

        return Button(x, y, s_iconTexture, s_iconIndices[(int)icon], options);
    }

    public static bool Button(float x, float y, IconTypes icon, bool enabled)
    {
        ButtonOptions option = ButtonOptions.Normal;
        if (!enabled)
        {
            option = ButtonOptions.Disabled;
        }
        return Button(x, y, icon, option);
    }

    public static bool Button(float x, float y, string text, bool enabled)
    {
        Rect r = new Rect(x, y, ButtonWidth, ButtonHeight);

        return Button(r, text, enabled);
    }

    /// <summary>
    /// A disabled button draws an empty box and then the text as a gray centered label, so it still
    /// reads as the caption.
    /// </summary>
    public static bool Button(Rect r, string text, bool enabled)
    {
        if (enabled)
        {
            if (GUI.Button(r, text))
            {
                Click();
                return true;
            }
        }
        else
        {
            GUI.Box(r, string.Empty);
            GUI.color = Color.gray;
            CenteredLabel(r.x + r.width / 2, r.y + r.height / 2, text);
            GUI.color = Color.white;
        }

        return false;
    }

    /// <summary>
    /// Unlike the other icon buttons, the atlas entry is stretched to fill r instead of being
    /// centered at its own size.
    /// </summary>
    public static bool Button(Rect r, IconTypes icon)
    {
        bool clicked = false;
        clicked = GUI.Button(r, string.Empty);
        if (clicked)
        {
            Click();
        }

        if (r.Contains(MousePosition))
        {
            GUI.color = Color.white;
        }
        else
        {
            GUI.color = Color.gray;
        }

        TextureAtlas texture = s_iconTexture;
        int entry = s_iconIndices[(int)icon];

        Rect local = new Rect(0, 0, r.width, r.height);
        TextureAtlasEntry tae = texture.Entries[entry];

        GUI.DrawTextureWithTexCoords(new Rect(r.x + local.x, r.y + local.y, local.width, local.height), texture.Texture, tae.UvRect);

        GUI.color = Color.white;

        return clicked;
    }

    public static bool ButtonSilent(float x, float y, IconTypes icon)
    {
        return Button(x, y, s_iconTexture, s_iconIndices[(int)icon], ButtonOptions.Silent);
    }

    public static bool ButtonSilent(float x, float y, IconTypes icon, bool enabled)
    {
        ButtonOptions opt = ButtonOptions.Silent;
        if (!enabled)
        {
            opt |= ButtonOptions.Disabled;
        }
        return Button(x, y, s_iconTexture, s_iconIndices[(int)icon], opt);
    }

    /// <summary>
    /// Plays no sound on click; when disabled the box shows the text with the skin's box style.
    /// </summary>
    public static bool ButtonSilent(float x, float y, string text, bool enabled)
    {
        Rect area = new Rect(x, y, GameUI.ButtonWidth, GameUI.ButtonHeight);

        if (enabled)
        {
            // Just a button
            if (GUI.Button(area, text))
            {
                return true;
            }
        }
        else
        {
            GUI.Box(area, text);
        }

        return false;
    }

    public static bool ButtonSilent(float x, float y, string text)
    {
        return ButtonSilent(x, y, text, true);
    }

    public static bool Button(float x, float y, string text)
    {
        return Button(x, y, text, true);
    }

    /// <summary>
    /// Uses the current skin's Label style, so after Setup it measures with the game skin.
    /// </summary>
    public static Vector2 MeasureText(string text)
    {
        return GUI.skin.GetStyle("Label").CalcSize(new GUIContent( text ));
    }

    public static float MeasureTextHeight(string text, float width)
    {
        GUIContent gc = new GUIContent(text);
        GUIStyle gs = GUI.skin.GetStyle("Label");
        return gs.CalcHeight(gc, width);
    }

    /// <summary>
    /// Centers the measured text on (x, y) and returns the rect it occupied.
    /// </summary>
    public static Rect CenteredLabel(float x, float y, string text)
    {
        Vector2 size = GUI.skin.GetStyle("Label").CalcSize( new GUIContent( text ));
        Rect area = new Rect(x - size.x / 2, y - size.y / 2, size.x, size.y);

        Label(area, text);
        return area;
    }

    /// <summary>
    /// Draws a one-unit black drop shadow at (+1, +1) with the caller's alpha, then the text in the
    /// original color on top.
    /// </summary>
    public static Rect Label(Rect r, string text)
    {
        Color orig = GUI.color;
        GUI.color = new Color(0, 0, 0, orig.a);

        GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), text);
        GUI.color = orig;

        GUI.Label(r, text);

        return r;
    }

    public static Rect Label(float x, float y, string text)
    {
        return Label(x, y, text, TextAlignment.Left);
    }

    /// <summary>
    /// Measures the text so Right moves x left by the full width and Center by half; y is the top
    /// edge in all cases.
    /// </summary>
    public static Rect Label(float x, float y, string text, TextAlignment halign)
    {
        Vector2 size = GUI.skin.GetStyle("Label").CalcSize(new GUIContent( text ));

        if (halign == TextAlignment.Right)
        {
            x -= size.x;
        }
        else if (halign == TextAlignment.Center)
        {
            x -= size.x / 2;
        }

        Rect area = new Rect(x, y, size.x, size.y);
        Label(area, text);
        return area;
    }

    /// <summary>
    /// Spawns a copy of the DamageText prefab colored by damage type. A negative amount is shown as
    /// its absolute value in green, which replaces the type color. The color goes to both the
    /// text's material and its BattleText component.
    /// </summary>
    public static Transform CreateDamageText(int damage, DamageTypes damageType)
    {
        var instance = Instantiate(Instance.DamageText) as Transform;
        var text = instance.GetComponent<TextMesh>();
        Color c = DamageTypeColor[(int)damageType];
        var battleText = instance.GetComponent<BattleText>();

        if (damage < 0)
        {
            damage = -damage;
            c = Color.green;
        }

        text.renderer.material.color = c;
        battleText.Color = c;
        text.text = damage.ToString();

        return instance;
    }

    public static string ShowDialog(string title, string text, string[] options)
    {
        // Get a centered area
        Rect area;

        // A 180×180 box centered on the 320×240 screen, at (70, 30).
        area = CenterRect(9 * 20, 9 * 20);

        return ShowDialog(area, title, text, options);
    }

    /// <summary>
    /// Immediate-mode dialog: call it every OnGUI pass; it returns null until one of the option
    /// buttons is clicked, then that option's string. Inside a 180×180 box at (70,30) the text area
    /// is (74, 46, 172, 120) and the buttons sit at y = 170.
    /// </summary>
    public static string ShowDialog(Rect uiRect, string title, string text, string[] options)
    {
        float buttonY;
        float buttonX;

        GUI.Box(uiRect, string.Empty);

        Label(uiRect.x + uiRect.width / 2, uiRect.y, title, TextAlignment.Center);

        GUI.TextArea(new Rect(uiRect.x + ButtonSpacing, uiRect.y + LabelSpacing, uiRect.width - ButtonSpacing * 2, uiRect.height - ButtonHeight - ButtonSpacing * 2 - LabelSpacing), text);

        // Create a row of buttons off of the bottom of the rect
        if (options.Length == 0)
        {
            // With no options given, a single Ok button is shown so the dialog can be dismissed.
            options = new string[]{ "Ok" };
        }

        buttonY = uiRect.y + uiRect.height - ButtonHeight - ButtonSpacing;
        float width = (ButtonSpacing + ButtonWidth) * options.Length;

        // Centers the button row: e.g. 2 options give width (4 + 36) × 2 = 80, so the first button
        // is at 70 + 90 − 40 = 120.
        buttonX = uiRect.width / 2 + uiRect.x - width * 0.5f;
        for (int i = 0; i < options.Length; ++i)
        {
            // An option spelled exactly "Ok" is drawn as the Ok icon button; every other option is
            // drawn as a text button.
            if ("Ok" == options[i])
            {
                if (Button(buttonX, buttonY, IconTypes.Ok))
                {
                    return options[i];
                }
            }
            else
            {
                if (Button(buttonX, buttonY, options[i]))
                {
                    return options[i];
                }

            }
            buttonX += ButtonWidth + ButtonSpacing;
        }

        return null;
    }

    [Flags]
    public enum ProfileButtonMode
    {
        /// <summary>
        /// Flags read by DrawProfile: Normal allows clicks on a character, Empty makes a null slot
        /// clickable, Darkened tints the background (and the portrait unless overridden), NoText
        /// suppresses the tooltip, and DarkenedFG tints the portrait.
        /// </summary>
        None = 0,
        Normal = 1 << 0,
        Empty = 1 << 1,
        Darkened = 1 << 2,
        NoText = 1 << 3,
        DarkenedFG = 1 << 4,

        Both = Normal | Empty,
        NormalDark = Normal | Darkened,
    }

    /// <summary>
    /// Justify determines where the origin of the draw is with respect to its corner.
    /// </summary>
    [Flags]
    public enum Justify
    {
        /// <summary>
        /// Values are left and top.
        /// </summary>
        None = 0,
        /// <summary>
        /// The bit (1<<0) is right.
        /// </summary>
        Right = 1 << 0,
        /// <summary>
        /// The bit (1<<1) is bottom.
        /// </summary>
        Bottom = 1 << 1,
        /// <summary>
        /// Both bits.
        /// </summary>
        Both = 3,
    }
}
