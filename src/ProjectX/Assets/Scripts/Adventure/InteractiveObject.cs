/*
 * Base class for grid-placed objects the party can use. Start registers the GridTransform with the
 * dungeon's BlockGridManager, and OnDestroy unregisters it. The player and object hooks do nothing
 * by default. Active is serialized after the base fields.
 */
using System.Xml;
using UnityEngine;

[RequireComponent(typeof(GridTransform))]
public class InteractiveObject : SerializableDungeonComponent
{
    protected BlockGridManager m_grid;
    protected GridTransform m_gridTransform;
    protected TurnManager m_turnManager;

    public bool Active = true;

    void Awake()
    {
        // The TurnManager is looked up in Awake so it is ready before any Start runs.
        m_turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
    }

    void OnDestroy()
    {
        // m_grid is set only in Start, so an object destroyed before Start skips unregistering.
        if (m_grid)
        {
            m_grid.Unregister(m_gridTransform);
        }
    }

	// Use this for initialization
    protected new void Start()
    {
        m_gridTransform = GetComponent<GridTransform>();
        m_gridTransform.Reset();
        m_grid = Dungeon.Instance.GetComponent<BlockGridManager>();
        m_grid.Register(m_gridTransform);
        // The behaviour is disabled after registering; subclasses that need OnGUI enable it again
        // after calling base.Start.
        enabled = false;
    }

    public virtual void OnPlayerEnter(GameObject player)
    { }

    public virtual void OnPlayerEntered(GameObject player)
    { }

    public virtual void OnPlayerExited(GameObject player)
    { }

    public virtual void OnObjectEnter(GameObject obj)
    { }

    public virtual void OnObjectEntered(GameObject obj)
    { }

    public virtual void OnObjectExited(GameObject obj)
    { }

    public virtual bool Interact(GameObject player)
    {
        return Active;
    }

    public override void ReadXml(XmlReader reader)
    {
        base.ReadXml(reader);
        Active = reader.Read<bool>();
    }

    public override void WriteXml(XmlWriter writer)
    {
        base.WriteXml(writer);
        writer.Write<bool>(Active);
    }
}
