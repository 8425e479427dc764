/*
 * Base for tabs hosted under a tabbed parent, either TabbedBuildingUI for town buildings or
 * TabbedWorldUI for world objects. Each accessor looks up those components on the parent transform
 * at call time, so a tab resolves its town, world object, party and owning UI from whichever
 * parent it is attached to. By default it only draws its Name centred.
 */
using UnityEngine;


public class BuildingTab : MonoBehaviour
{
    /// <summary>
    /// Layout area for the tab's content; subclasses use its size to fit their grids.
    /// </summary>
    public Rect TabRegion = new Rect(40, 0, 240, 240);
    public string Name;

    /// <summary>
    /// Placeholder drawing; subclasses provide their own OnGUI.
    /// </summary>
    void OnGUI()
    {
        GameUI.Setup();
        GameUI.Label(GameUI.CenterRect(200, 100), Name);
    }


    public virtual void BuildingUpgraded() { }
    

    public bool IsTown { get {   return null != this.transform.parent.GetComponent<TabbedBuildingUI>();    } }
    public bool IsWorld { get { return null != this.transform.parent.GetComponent<TabbedWorldUI>(); } }

	/// <summary>
	/// Only town tabs have a TownUI; under a world parent this returns null.
	/// </summary>
	public TownUI TownUI				// accesses the townui
    {
		get
		{
	        TabbedBuildingUI tabIfAny = transform.parent.GetComponent<TabbedBuildingUI>();
	        if (null != tabIfAny)
	        {
	            return tabIfAny.TownUI;
	        }
	        return null;
		}
    }

	/// <summary>
	/// For a town tab this is the building's town, not the building itself.
	/// </summary>
	public WorldObject WorldObject					//accesses worldobject
	{
		get
		{
			TabbedBuildingUI tabIfAny = transform.parent.GetComponent<TabbedBuildingUI>();
			if(null != tabIfAny)
			{
				return tabIfAny.Building.GetTown();
			}
			TabbedWorldUI worldTab = transform.parent.GetComponent<TabbedWorldUI>();
			if(null != worldTab)
			{
				return worldTab.WorldObject;
			}
			return null;
		}
	}

	public Town Town
	{
		get
		{
			// Null when the world object is not a Town, e.g. a non-town world tab.
			return WorldObject as Town;
		}
	}

	/// <summary>
	/// Switches the parent tab UI on or off, used to hide the menu while another mode such as a
	/// dungeon runs.
	/// </summary>
	public void EnableUI(bool enable)
	{
		TabbedBuildingUI tabIfAny = transform.parent.GetComponent<TabbedBuildingUI>();
		if(null != tabIfAny)
		{
			tabIfAny.dialogEnabled = enable;
			tabIfAny.enabled = enable;
		}

		TabbedWorldUI worldTab = transform.parent.GetComponent<TabbedWorldUI>();
		if(null != worldTab)
		{
			worldTab.enabled = enable;
		}
	}

    /// <summary>
    /// Only world tabs have an interacting party; town tabs get null.
    /// </summary>
    public Party InteractingParty
    {
        get
        {
            TabbedWorldUI worldTab = transform.parent.GetComponent<TabbedWorldUI>();
            if(null != worldTab)
            {
                return worldTab.InteractingParty;
            }
            return null;
        }
    }
}
