/*
 * Runs the world-map screen in Unity: camera scrolling and zooming, choosing parties and map
 * objects, timed party movement, ending turns and the on-screen buttons. Each frame, Update first
 * applies keyboard, edge-scroll and zoom input. It then either walks the camera through a queue of
 * view points or steps party movement. OnGUI draws the buttons and handles clicks according to the
 * current UIMode. The mode, the selected party and the selected object are state that every path
 * reads and changes. The camera position in View is copied into the HexTileRenderer every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class WorldUI : MonoBehaviour
{
    /// <summary>
    /// Found in Awake so that Start and every later frame can use it; it is the first
    /// HexTileRenderer on the "World Renderer" object.
    /// </summary>
    private HexTileRenderer m_renderer;

    public Texture2D m_face;

    public Transform GuildUI;
    public UIDialog WorldObjectUI;
    public Transform PartyInventoryUI;

    public int DebugLoadSave;

    /// <summary>
    /// Seconds between movement steps; Update adds frame time to m_movementTimer and takes one step
    /// each time the timer passes this value.
    /// </summary>
    public float MovementRate = 0.5f;
    /// <summary>
    /// Distance from a screen edge, in GameUI mouse coordinates, within which the pointer scrolls
    /// the view.
    /// </summary>
    public float ScrollBorderSize = 16.0f;

    /// <summary>
    /// The current mode picks which branch of Update, UpdateInput and OnGUI runs; scrolling and
    /// zoom keys only work in Default and PartySelected.
    /// </summary>
    private enum UIMode
    {
        Default,
        ShowViewPoints,
        EventSelected,
        ResolveEvent,
        PartySelected,
        PartyObjectInteraction,
        ObjectSelected,
        DialogSelected,
        PartyInventory,
        PartyMovement,
        SinglePartyMovement,
    }

    private UIMode m_uiMode;

    /// <summary>
    /// Setting Default also clears both selections, so code that picks a party must set the mode
    /// before it assigns m_selectedParty, as Start does.
    /// </summary>
    private UIMode Mode
    {
        get { return m_uiMode;  }
        set { 
            m_uiMode = value;
            if (m_uiMode == UIMode.Default)
            {
                m_selectedParty = null;
                m_selectedObject = null;
            }
        }
    }

    /// <summary>
    /// When true, the turn ends once party movement stops and no party has started an automatic
    /// interaction.
    /// </summary>
    private bool m_autoNextTurn;

    private WorldParty m_selectedParty;
    private float m_movementTimer;

    public WorldParty SelectedParty { get { return m_selectedParty; } }

    private WorldObject m_selectedObject;

    public WorldObject SelectedObject { get { return m_selectedObject; } }

    private List<WorldEntity> m_multiselectedEntities;

    /// <summary>
    /// World-space centre of the camera; it keeps fractions, while the renderer gets whole numbers
    /// each frame.
    /// </summary>
    public Vector2 View;
    /// <summary>
    /// The mode to go back to once the view-point queue is empty; it is only recorded when the mode
    /// is not already ShowViewPoints.
    /// </summary>
    private UIMode m_preViewMode;
    /// <summary>
    /// A queue of camera targets; a trailing null marks that the return-to-start point has already
    /// been added.
    /// </summary>
    private List<ViewPoint> m_viewPoints = new List<ViewPoint>();

    private bool m_showMoveHelp = true;
    private bool m_showEndTurnHelp = true;

    /// <summary>
    /// Zoom animates from m_prevMagnification to m_nextMagnification as m_zoomTimer runs from 0 to
    /// 1 second; while they are equal no zoom is in progress.
    /// </summary>
    private float m_nextMagnification;
    private float m_prevMagnification;
    private float m_zoomTimer;
    public float Magnification = 1.0f;

    /// <summary>
    /// World units per second at magnification 1; UpdateInput divides it by Magnification, so 128
    /// at 4x gives 32 units per second.
    /// </summary>
    public int ScrollRate = 128;

    public float ViewScrollRate = 0.5f;

    public int DungeonLevelDistance = 6;
    public int DungeonLevelNoise = 4;

    public AudioClip Music;
    
    private void Awake()
    {
        // Find returns null when no object has this name, which would throw here.
        var components = GameObject.Find("World Renderer").GetComponents<HexTileRenderer>();
        m_renderer = components[0];
    }
    
	// Use this for initialization
	void Start ()
    {
        // Set before choosing a party, because setting Default clears the selections.
        Mode = UIMode.Default;
        m_autoNextTurn = false;
        Magnification = 1.0f;
        m_nextMagnification = Magnification;
        m_prevMagnification = Magnification;
        m_zoomTimer = 0;

        // First throws if the world has no towns; the camera starts centred on the first town.
        var p = Game.World.Towns.First().Position;
        View = m_renderer.TileToWorld(p.X, p.Y);
        m_renderer.View = View;
        m_renderer.Magnification = Magnification;

        // Selects the first party, if there is one, so the PartySelected controls show at once.
        var party = Game.World.Parties.FirstOrDefault();
        if (party != null)
        {
            m_selectedParty = party;
            Mode = UIMode.PartySelected;
        }

        m_showMoveHelp = false;
        m_showEndTurnHelp = false;
    }

    /// <summary>
    /// Starts the world music when the game's current mode is World.
    /// </summary>
    private void GameModeChanged()
    {
        if (Game.CurrentMode == GameMode.World)
        {
            FlowController.Instance.PlayMusic(Music);
        }
    }

    /// <summary>
    /// Shows a message by wrapping it in a DialogWorldObject; the DialogSelected branch of OnGUI
    /// then calls Interact until it returns true. Any selected party stays selected.
    /// </summary>
    public void ShowDialog(string title, string text)
    {
        var dialog = new DialogWorldObject();
        dialog.Name = title;
        dialog.DialogText = text;
        dialog.BeginInteraction(null);

        m_selectedObject = dialog;
        Mode = UIMode.DialogSelected;
    }

    /// <summary>
    /// The active party comes from Game.World.Parties by index, not from the list passed in. The
    /// mode is set before EnterDungeon, so OnGUI handles the rest through PartyObjectInteraction.
    /// </summary>
    public void LoadDungeon(List<WorldParty> parties, int activeParty, DungeonWorldObject wo)
    {
        m_selectedObject = wo;
        m_selectedParty = Game.World.Parties[activeParty];
        Mode = UIMode.PartyObjectInteraction;

        wo.EnterDungeon(parties, activeParty);
    }

    void Update()
    {
        // Input runs first, so a zoom in progress keeps animating in every mode, including during
        // movement and view points.
        UpdateInput();

        if (Mode == UIMode.ShowViewPoints)
        {
            // The first time through with a new queue, the current View is added as a last point
            // and then a null marker. The camera therefore comes back to where it started.
            if (m_viewPoints.Count > 0)
            {
                if (m_viewPoints.Last() != null)
                {
                    m_viewPoints.Add(new ViewPoint { Position = View });
                    m_viewPoints.Add(null);
                }

                // Each message is logged once, when its point reaches the front; it is then set to
                // null so it is not logged again.
                if (m_viewPoints[0].Message != null)
                {
                    MessageLog.AddMessage(m_viewPoints[0].Message);
                    m_viewPoints[0].Message = null;
                }

                // Eases the camera by a fraction of the remaining distance each frame, so it slows
                // near the target. At 60 fps with ViewScrollRate 0.5 the factor is about 0.0083.
                View = Vector2.Lerp(View, m_viewPoints[0].Position, Time.deltaTime * ViewScrollRate);
                m_renderer.View = View;

                var dx = m_viewPoints[0].Position - View;
                var d = dx.sqrMagnitude;
                // A squared distance below 0.1, a gap of about 0.32 units, snaps the camera to the
                // point and moves on to the next one.
                if (d < 0.1)
                {
                    View = m_viewPoints[0].Position;
                    m_viewPoints.RemoveAt(0);
                }

                // The null marker is always last, so after a removal index 0 holds either a point
                // or the marker. The marker is removed as soon as it reaches the front, which can
                // leave the list empty.
                if (m_viewPoints[0] == null)
                {
                    m_viewPoints.RemoveAt(0);
                }
            }
            else
            {
                // Restores the earlier mode, falling back to Default so the camera cannot stay
                // stuck showing view points.
                Mode = m_preViewMode;
                if (Mode == UIMode.ShowViewPoints)
                {
                    Mode = UIMode.Default;
                }
            }
        }

        if (Mode == UIMode.PartyMovement || Mode == UIMode.SinglePartyMovement)
        {
            // Subtracting MovementRate instead of resetting keeps the leftover time, so steps keep
            // an even pace.
            m_movementTimer += Time.deltaTime;
            if (m_movementTimer > MovementRate)
            {
                m_movementTimer -= MovementRate;

                var didMove = false;
                if (Mode == UIMode.SinglePartyMovement)
                {
                    if (m_selectedParty != null)
                    {
                        didMove = Game.World.MoveParty(m_selectedParty);
                    }
                }
                else
                {
                    didMove = Game.World.MoveParties();
                }
                // The camera jumps to the selected party after every step, in both movement modes.
                if (SelectedParty != null)
                {
                    SetView(SelectedParty.Position);
                }

                // Once any step moves a party, the movement hint stays hidden.
                m_showMoveHelp = m_showMoveHelp && !didMove;

                // A step in which nothing moved means movement is over. A ShowViewPoints mode set
                // during the step is kept so that its queue still plays.
                if (!didMove)
                {
                    if (m_selectedParty != null)
                    {
                        if (Mode != UIMode.ShowViewPoints)
                        {
                            Mode = UIMode.PartySelected;
                        }
                    }
                    else
                    {
                        Mode = UIMode.Default;
                    }

                    // Check to see if a party has reached its destination object.
                    foreach (var party in Game.World.Parties)
                    {
                        if (party.Path == null)
                        {
                            var obj = Game.World.FindObject(party.Position);
                            if (obj != null && obj.AutoInteraction(party) && obj.WantInteraction(party))
                            {
                                SetViewFocus(party.Position);

                                m_selectedParty = party;
                                m_selectedObject = obj;
                                Mode = UIMode.PartyObjectInteraction;
                                obj.BeginInteraction(SelectedParty);
                                m_autoNextTurn = false;
                                return;
                            }
                        }
                    }

                    // Writes stats and ends the turn, then switches to ShowViewPoints. If nothing
                    // was queued, the next Update finds the queue empty and restores m_preViewMode
                    // at once.
                    if (m_autoNextTurn)
                    {
                        Game.UniverseStats.Write();
                        Game.World.NextTurn();
                        m_autoNextTurn = false;
                        if (Mode != UIMode.ShowViewPoints)
                        {
                            m_preViewMode = Mode;
                        }
                        Mode = UIMode.ShowViewPoints;
                    }
                }
            }
        }
    }

    public void AddViewPoint(Point focus)
    {
        AddViewPoint(focus, null);
    }
    /// <summary>
    /// Converts the tile to world space and queues it; calling this again while points are playing
    /// adds to the same queue.
    /// </summary>
    public void AddViewPoint(Point focus, string msg)
    {
        var pos = m_renderer.TileToWorld(focus);
        m_viewPoints.Add(new ViewPoint { Position = pos, Message = msg });
        if (Mode != UIMode.ShowViewPoints)
            m_preViewMode = Mode;
        Mode = UIMode.ShowViewPoints;
    }

    private bool IsInView(Vector2 point)
    {
        // The visible world rectangle is the screen size divided by the magnification, centred on
        // View; a 1920x1080 screen at 2x covers 960x540 world units.
        return new Rect(View.x - Screen.width * 0.5f / Magnification, View.y - Screen.height * 0.5f / Magnification, Screen.width / Magnification, Screen.height / Magnification).Contains(point);
    }

    /// <summary>
    /// Always moves the camera; SetViewFocus below only moves it when the target is off screen.
    /// </summary>
    private void SetView(Point focus)
    {
        var pos = m_renderer.TileToWorld(focus);
        View = pos;
        m_renderer.View = View;
    }
    private void SetViewFocus(Point focus)
    {
        var pos = m_renderer.TileToWorld(focus);
        if (!IsInView(pos))
        {
            View = pos;
            m_renderer.View = View;
        }
    }

    void UpdateInput()
    {
        // Keyboard and edge scrolling and the zoom keys only work in Default and PartySelected.
        if (Mode == UIMode.Default || Mode == UIMode.PartySelected)
        {
            var left = Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A);
            var right = Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D);
            var down = Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S);
            var up = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W);

            // The raw Unity mouse position must be inside the window, so a pointer outside the
            // window does not scroll.
            var inside = new Rect(0, 0, Screen.width, Screen.height);
            if (inside.Contains(Input.mousePosition))
            {
                // The GameUI mouse y grows downward, so a small y means the top edge and scrolls
                // up.
                if (GameUI.MousePosition.x < ScrollBorderSize)
                {
                    if (Input.mousePosition.x >= 0)
                    {
                        left = true;
                    }
                }
                if (GameUI.MousePosition.x > GameUI.ScreenWidth - ScrollBorderSize)
                {
                    if (Input.mousePosition.x < Screen.width)
                    {
                        right = true;
                    }
                }
                if (GameUI.MousePosition.y < ScrollBorderSize)
                {
                    if (Input.mousePosition.y >= 0)
                    {
                        up = true;
                    }
                }
                if (GameUI.MousePosition.y > GameUI.ScreenHeight - ScrollBorderSize)
                {
                    if (Input.mousePosition.y < Screen.height)
                    {
                        down = true;
                    }
                }
            }

            var adjScrollRate = ScrollRate / Magnification;

            if (up)
            {
                // Up lowers View.y, so world y grows downward like screen y.
                View.y -= Time.deltaTime * adjScrollRate;
            }
            if (down)
            {
                View.y += Time.deltaTime * adjScrollRate;
            }
            if (right)
            {
                View.x += Time.deltaTime * adjScrollRate;
            }
            if (left)
            {
                View.x -= Time.deltaTime * adjScrollRate;
            }

            if (Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Z))
            {
                // A new zoom step only starts once the last one has finished, so holding the key
                // doubles the zoom about once a second.
                if (m_nextMagnification == Magnification)
                {
                    m_nextMagnification = Magnification * 2f;
                    // Zoom in doubles the magnification up to 16x; zoom out below halves it down
                    // to 0.0625x, which is 1/16.
                    m_nextMagnification = Mathf.Min(16f, m_nextMagnification);
                    m_prevMagnification = Magnification;
                    m_zoomTimer = 0f;
                }
            }
            else if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus) || Input.GetKey(KeyCode.X))
            {
                if (m_nextMagnification == Magnification)
                {
                    m_nextMagnification = Magnification * 0.5f;
                    m_nextMagnification = Mathf.Max(0.0625f, m_nextMagnification);
                    m_prevMagnification = Magnification;
                    m_zoomTimer = 0f;
                }
            }
        }

        m_zoomTimer += Time.deltaTime;
        // Mathf.Lerp clamps its factor to 1, so the timer may keep growing without overshooting.
        // With no zoom in progress prev equals next, and the value does not change.
        Magnification = Mathf.Lerp(m_prevMagnification, m_nextMagnification, m_zoomTimer);
        if (m_zoomTimer >= 1.0f)
        {
            Magnification = m_nextMagnification;
            m_prevMagnification = Magnification;
        }

        // Only the renderer's copy is cut to whole numbers; View keeps its fractions, so slow
        // scrolling still adds up.
        m_renderer.View.x = (int)View.x;
        m_renderer.View.y = (int)View.y;

        m_renderer.Magnification = Magnification;
    }

    void AutoMove()
    {
        // Moves every party without ending the turn. Starting the timer at 80% of MovementRate
        // makes the first step come after 20% of it, which is 0.1 s at 0.5.
        Mode = UIMode.PartyMovement;
        m_movementTimer = MovementRate * 0.8f;
        m_autoNextTurn = false;
    }
    /// <summary>
    /// Same as AutoMove, but the turn ends once movement stops.
    /// </summary>
    void BeginNextTurn()
    {
        Mode = UIMode.PartyMovement;
        m_movementTimer = MovementRate * 0.8f;
        m_autoNextTurn = true;
    }

    /// <summary>
    /// Returns an empty list for a hidden tile. Parties come before objects in the list, so callers
    /// that scan in order find a party first.
    /// </summary>
    private List<WorldEntity> SelectAllEntities(Point pos)
    {
        var entities = new List<WorldEntity>();
        if (!Game.World.IsTileVisible(pos))
        {
            return entities;
        }

        var parties = Game.World.Parties.FindAll(wp => wp.Position == pos);
        var objects = Game.World.Objects.FindAll(wo => wo.Position == pos);

        foreach (var p in parties)
        {
            entities.Add(p);
        }
        foreach (var o in objects)
        {
            entities.Add(o);
        }

        return entities;
    }

    /// <summary>
    /// Returns true only when the clicked tile holds the already selected party. An empty visible
    /// tile resets to Default, and a party wins over any object on the same tile.
    /// </summary>
    private bool SelectEntities(Point pos)
    {
        if (!Game.World.IsTileVisible(pos))
        {
            return false;
        }

        var entities = SelectAllEntities(pos);
        if (entities.Count == 0)
        {
            Mode = UIMode.Default;
            return false;
        }

        foreach (var e in entities)
        {
            if (e is WorldParty)
            {
                var isAlready = (e == m_selectedParty);
                Mode = UIMode.PartySelected;
                m_selectedParty = e as WorldParty;
                return isAlready;
            }
        }
        foreach (var e in entities)
        {
            if (e is WorldObject)
            {
                var obj = e as WorldObject;
                // Only objects that accept an interaction without a party are opened; if none
                // does, the mode stays as it was.
                if (obj.WantInteraction(null))
                {
                    Mode = UIMode.ObjectSelected;
                    m_selectedObject = obj;
                    obj.BeginInteraction(null);
                    return false;
                }
            }
        }

        return false;
    }

    void OnGUI()
    {
        // OnGUI can run several times per frame, once for each GUI event, so every click check
        // below may run more than once per frame.
        RenderSettings.fog = false;
        GameUI.Setup();

        GameUI.ShowWorldResources();

        var mousePos = m_renderer.ScreenToTilePoint(GameUI.MousePosition);
        // The turn can end only when no world event is still in progress. shouldMove is true if
        // any party can still move this turn.
        bool canEndTurn = Game.World.Events.Find(e => e.State == WorldEventState.InProgress) == null;
        bool shouldMove = Game.World.Parties.Find(wp => Game.World.CanMoveThisTurn(wp)) != null;

        // The end-turn hint shows only when no party can move and at least one has spent movement
        // points.
        if (m_showEndTurnHelp)
        {
            if (shouldMove == false)
            {
                var anyMoved = false;
                foreach (var party in Game.World.Parties)
                {
                    if (party.MovementPoints != party.MaxMovementPoints)
                    {
                        anyMoved = true;
                    }
                }
                if (anyMoved)
                {
                    GameUI.Label(GameUI.ButtonWidth * 2, GameUI.ScreenHeight - GameUI.ButtonHeight * 2 + 12, "Click End Turn if Done");
                }
            }
        }

        // Both buttons are disabled while parties move or the camera follows view points.
        if (Mode == UIMode.PartyMovement || Mode == UIMode.ShowViewPoints)
        {
            shouldMove = false;
            canEndTurn = false;
        }

        // The end-turn button pulses once nothing is left to move.
        var endTurnOpt = GameUI.ButtonOptions.Disabled;
        if (canEndTurn)
        {
            if (shouldMove == false)
            {
                endTurnOpt = GameUI.ButtonOptions.Pulse;
            }
            else
            {
                endTurnOpt = GameUI.ButtonOptions.Normal;
            }
        }
        // Buttons stack upward from the bottom-right corner: end turn, move, game menu, quest
        // menu. Each returns at once so no other click is handled in the same event.
        if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - GameUI.ButtonHeight - GameUI.ButtonSpacing, GameUI.IconTypes.Hourglass, endTurnOpt))
        {
            m_showEndTurnHelp = false;
            BeginNextTurn();
            return;
        }
        else if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - (GameUI.ButtonHeight + GameUI.ButtonSpacing) * 2, GameUI.IconTypes.Move, shouldMove))
        {
            AutoMove();
            return;
        }
        else if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - (GameUI.ButtonHeight + GameUI.ButtonSpacing) * 3, GameUI.IconTypes.Settings))
        {
            // Disabling this component stops Update and OnGUI while the menu is open; OnDone turns
            // them back on. OnLoad sets Default, which clears the selections after a load.
            enabled = false;
            var menu = UIManager.ShowDialog(UIManager.Instance.GameMenu) as GameMenuUI;
            menu.OnLoad = delegate
            {
                Mode = UIMode.Default;
            };
            menu.OnDone = delegate
            {
                enabled = true;
            };
        }
        else if (GameUI.Button(GameUI.ScreenWidth - GameUI.ButtonWidth - GameUI.ButtonSpacing, GameUI.ScreenHeight - (GameUI.ButtonHeight + GameUI.ButtonSpacing) * 4, GameUI.IconTypes.Settings))
        {
            enabled = false;
            var menu = UIManager.ShowDialog(UIManager.Instance.QuestMenu);
            menu.OnDone = delegate
            {
                enabled = true;
            };
        }

        var townsLeft = GameUI.ButtonSpacing;
        var townsTop = GameUI.ButtonSpacing;
        // The slot moves on for every town, owned or not, so each town's button keeps a fixed
        // place.
        foreach (var town in Game.World.Towns)
        {
            if (town.Owned)
            {
                if (GameUI.Button(townsLeft, townsTop, "Town"))
                {
                    // The first click centres the camera on the town. A second click opens the
                    // town if View still exactly equals that position, so any scrolling in between
                    // means it only centres again.
                    if (m_renderer.TileToWorld(town.Position) == View)
                    {
                        if (town.WantInteraction(null))
                        {
                            Mode = UIMode.ObjectSelected;
                            m_selectedObject = town;
                            town.BeginInteraction(null);
                            return;
                        }
                    }
                    else
                    {
                        SetView(town.Position);
                    }
                }
            }
            townsLeft += GameUI.ButtonWidth + GameUI.ButtonSpacing;
        }

        var profLeft = GameUI.ButtonSpacing;
        var profTop = GameUI.ScreenHeight - GameUI.ButtonSpacing - GameUI.ProfileHeight;
        foreach (var party in Game.World.Parties)
        {
            var rect = new Rect(profLeft, profTop, GameUI.ProfileWidth, GameUI.ProfileHeight);
            // Right-clicking a profile only centres the camera on that party.
            if (rect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(1))
            {
                View = m_renderer.TileToWorld(party.Position);
                return;
            }

            var opt = GameUI.ProfileButtonMode.Normal;
            if (party != SelectedParty)
            {
                opt = GameUI.ProfileButtonMode.NormalDark;
            }
            if (GameUI.DrawProfile(party.Party.Leader as Character, profLeft, profTop, opt | GameUI.ProfileButtonMode.NoText, true, party.BackgroundImage))
            {
                // Clicking the selected party's portrait opens its inventory and disables this
                // component. The inventory's OnDone turns it back on, selects the party again and
                // destroys the inventory.
                if (party == SelectedParty)
                {
                    Mode = UIMode.PartyInventory;
                    enabled = false;
                    var inventory = Instantiate(PartyInventoryUI) as Transform;
                    inventory.GetComponent<PlayerHud>().Party = SelectedParty.Party;
                    inventory.GetComponent<PlayerHud>().OnDone = delegate
                    {
                        enabled = true;
                        Mode = UIMode.PartySelected;
                        Destroy(inventory.gameObject);
                    };
                }
                else
                {
                    Mode = UIMode.PartySelected;
                    m_selectedParty = party;
                }
                return;
            }
            profLeft += GameUI.ProfileWidth + GameUI.ButtonSpacing;
        }

        if (Mode == UIMode.Default)
        {
            // In Default, a left click on a visible tile selects what is there, and a right click
            // centres the camera on the tile.
            if (Game.World.IsTileVisible(mousePos) && GameUI.GetMouseButtonUp(0))
            {
                SelectEntities(mousePos);
            }
            else if (Game.World.IsTileVisible(mousePos) && GameUI.GetMouseButtonUp(1))
            {
                View = m_renderer.TileCenterToWorld(mousePos);
            }
        }
        else if (Mode == UIMode.PartySelected)
        {
            if (m_showMoveHelp)
            {
                GameUI.Label(GameUI.ButtonWidth * 2, GameUI.ScreenHeight - GameUI.ButtonHeight * 2, "Right Click To Move");
            }

            // Drops back to Default when the selected party is gone or empty.
            if (m_selectedParty == null || m_selectedParty.Party == null || m_selectedParty.Party.IsEmpty)
            {
                Mode = UIMode.Default;
                return;
            }

            var isAlready = false;
            // A left click that picks anything other than the same party stops here, because the
            // selection has changed. Clicking the same party again sets isAlready, which opens the
            // first object on its tile that accepts an interaction without waiting for its button.
            if (Game.World.IsTileVisible(mousePos) && GameUI.GetMouseButtonUp(0))
            {
                isAlready = SelectEntities(mousePos);
                if (!isAlready)
                {
                    return;
                }
            }

            var buttonsLeft = GameUI.ButtonSpacing;
            // Action buttons sit in a row just above the profile row, one for each object on the
            // party's tile that accepts the party. Skipped entries do not use up a slot.
            var buttonsTop = GameUI.ScreenHeight - GameUI.ProfileHeight - GameUI.ButtonSpacing * 2 -GameUI.ButtonHeight;

            var entities = SelectAllEntities(SelectedParty.Position);
            foreach (var e in entities)
            {
                if (e is WorldParty)
                {
                    continue;
                }
                else if (e is WorldEvent)
                {
                    if (GameUI.Button(buttonsLeft, buttonsTop, "Event"))
                    {
                        return;
                    }
                }
                else if (e is WorldObject)
                {
                    var wo = e as WorldObject;
                    if (wo.WantInteraction(SelectedParty))
                    {
                        // Each button shows the first frame of the object's icon animation from
                        // the renderer's tile set, which must be an AnimatedTextureAtlas.
                        var atlas = (AnimatedTextureAtlas)m_renderer.TileSet;
                        var anim = atlas.Animations[wo.Type.IconAnimations[wo.Icon]];
                        if (isAlready || GameUI.Button(buttonsLeft, buttonsTop, atlas, anim.Frames[0],GameUI.ButtonOptions.Pulse))
                        {                           
                            m_selectedObject = wo;
                            Mode = UIMode.PartyObjectInteraction;
                            wo.BeginInteraction(SelectedParty);
                            return;
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                buttonsLeft += GameUI.ButtonWidth + GameUI.ButtonSpacing;
            }

            if (GameUI.GetMouseButtonUp(1))
            {
                // Right-clicking the end tile of the current path starts moving only this party,
                // and right-clicking the path's first tile clears the path. Any other tile asks
                // the world for a new route; if that route ends on the clicked tile, a second
                // right-click there starts moving.
                if (SelectedParty.Path != null && mousePos == SelectedParty.Path.Path.Last())
                {
                    // If the party is traveling along a path, then initiate movement.
                    Mode = UIMode.SinglePartyMovement;
                    m_movementTimer = MovementRate * 0.8f;
                }
                else if (SelectedParty.Path != null && mousePos == SelectedParty.Path.Path.First())
                {
                    // If the party has a path set, cancel the current path.
                    SelectedParty.Path = null;
                }
                else
                {
                    Game.World.RoutePartyTo(SelectedParty, mousePos);
                    Debug.Log(String.Format("Move To " + mousePos));
                }
            }
        }
        else if (Mode == UIMode.DialogSelected)
        {
            // Interact is called on every GUI event until it returns true. The object is then
            // closed, and the mode goes back to PartySelected if the selected party still has
            // living members, otherwise to Default.
            if (m_selectedObject.Interact())
            {
                m_selectedObject.EndInteraction();
                m_selectedObject = null;
                if (m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
                {
                    Mode = UIMode.PartySelected;
                }
                else
                {
                    Mode = UIMode.Default;
                }
            }
        }
        else if (Mode == UIMode.ObjectSelected)
        {
            if (m_selectedObject.Interact())
            {
                m_selectedObject.EndInteraction();
                m_selectedObject = null;
                if (m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
                {
                    Mode = UIMode.PartySelected;
                }
                else
                {
                    Mode = UIMode.Default;
                }
            }
        }
        else if (Mode == UIMode.PartyObjectInteraction)
        {
            if (m_selectedObject.Interact())
            {
                m_selectedObject.EndInteraction();
                m_selectedObject = null;
                if (m_selectedParty != null && m_selectedParty.Party.NumLivingMembers > 0)
                {
                    Mode = UIMode.PartySelected;
                }
                else
                {
                    // Computed before the mode is set to Default, which clears m_selectedParty.
                    // ShowDialog then switches to DialogSelected, so the defeat message runs
                    // through that branch.
                    var wasDefeated = m_selectedParty != null && m_selectedParty.Party.NumLivingMembers == 0;
                    Mode = UIMode.Default;
                    if (wasDefeated)
                    {
                        ShowDialog("Defeat!", "Your party has been defeated. Return to town and recruit new heroes.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a minimap texture in which each terrain value picks one of eight palette colours; a
    /// value above 7 throws.
    /// </summary>
    public static Texture2D CreateMap(World world)
    {
        var colors = new Color[]
        {
            new Color32(000, 038, 255, 255),
            new Color32(065, 178, 000, 255),
            new Color32(255, 214, 012, 255),
            new Color32(153, 153, 000, 255),
            new Color32(096, 096, 096, 255),
            new Color32(021, 059, 000, 255),
            new Color32(000, 137, 064, 255),
            new Color32(000, 000, 000, 255),
        };

        // Each tile becomes two pixels side by side, so a 64x48 world gives a 128x48 RGB texture
        // with no mipmaps. Row y of the terrain goes to texture row y, and Unity counts texture
        // rows from the bottom.
        var map = new Texture2D(world.Width * 2, world.Height, TextureFormat.RGB24, false);
        for (int y = 0; y < world.Height; y++)
        {
            for (int x = 0; x < world.Width; x++)
            {
                var clr = colors[world.Terrain[x, y]];
                map.SetPixel(x * 2, y, clr);
                map.SetPixel(x * 2 + 1, y, clr);
            }
        }

        // Apply uploads the pixels set above, so the texture shows them when it is drawn.
        map.Apply();
        return map;
    }
}
