/*
 * Opens UI for a world object. With no party it shows a simple dialog closed by "Ok". With a party
 * it instantiates the type's tabbed UI prefab, bound to the party and this object, and its OnDone
 * re-enables the world UI. m_interacting switches Description to InteractiveDescription and keeps
 * Interact holding the world UI off. Cleared and TurnCleared are only saved and loaded here.
 */
using System.Xml;
using UnityEngine;

public class InteractiveWorldObject : WorldObject
{
	public bool Cleared;
	public int TurnCleared;
		
	bool m_interacting;
	
	public InteractiveWorldObject()	
	{
	}
	
	public InteractiveWorldObject(WorldObjectType type, Point pos) : base(type, pos)
	{			
	}
	
	public override bool WantInteraction(WorldParty party)
	{
		return true;
	}
		
	public override void BeginInteraction(WorldParty party)
	{
		base.BeginInteraction(party);
		
		if (party == null)
		{
			// Put up a dialog
			WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
			WorldObjectUI wui = UIManager.ShowDialog(ui.WorldObjectUI) as WorldObjectUI;
			wui.WorldObject = this;		
			wui.ShowIcon = true;		
			wui.OnChoice = (string result) => 
			{
				if ("Ok" == result)
				{										
					m_interacting = false;
				}				
			};
		}
		else
		{
			WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
			// The type's UI prefab must have a TabbedWorldUI component, or the lines below fail.
			Transform tabbedUI = UnityEngine.Object.Instantiate(Type.UI) as Transform;
			TabbedWorldUI tabs = tabbedUI.GetComponent<TabbedWorldUI>();			
			tabs.InteractingParty = party.Party;
			tabs.WorldObjectType = Type;
			tabs.WorldObject = this;
			tabs.OnDone = () =>
			{				
				ui.enabled = true;
				m_interacting = false;
			};
		}
	
		m_interacting = true;
	}

	
	public override string Description
	{
		get
		{
			if (m_interacting)
			{
				return Type.InteractiveDescription;
			}
			else
			{
				return base.Description;
			}
		}
	}
	
	
	public override bool Interact()
	{		
		// Toggle the world UI on and off
		WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
		// The world UI stays disabled, and Interact returns false, until the dialog or tabbed UI
		// clears m_interacting.
		ui.enabled = !m_interacting; 
		return !m_interacting;
	}
		
	public override void ReadXml (XmlReader reader)
	{
		base.ReadXml (reader);
		// Must be read in the same order WriteXml writes them.
		Cleared = reader.Read<bool>();
		TurnCleared = reader.Read<int>();
	}
	
	public override void WriteXml (XmlWriter writer)
	{
		base.WriteXml (writer);
		writer.Write(Cleared);
		writer.Write(TurnCleared);
	}	
}
