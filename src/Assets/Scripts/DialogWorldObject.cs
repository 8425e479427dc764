/*
 * Shows a one-off message on the world map. It draws nothing and triggers automatically for any
 * party. The dialog shows DialogText through Description. Choosing "Ok" re-enables the world UI
 * and removes the object from the world, so it appears only once.
 */
using UnityEngine;

public class DialogWorldObject : WorldObject
{
	bool m_interacting;
	public string DialogText;

	public DialogWorldObject()
	{				 
	}
	
	public DialogWorldObject(WorldObjectType type, Point pos) : base(type, pos)
	{		
	}
		
	public override bool WantInteraction(WorldParty party)
	{
		return true;
	}
	
	public override void Draw(HexTileRenderer renderer)
	{
		
	}

	public override void BeginInteraction(WorldParty party)
	{
		base.BeginInteraction(party);
		WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
		WorldObjectUI wui = UIManager.ShowDialog(ui.WorldObjectUI) as WorldObjectUI;
		wui.WorldObject = this;
		wui.WorldObject = this;
		wui.ShowIcon = false;
		
		wui.OnChoice = (string result) => 
		{
			if ("Ok" == result)
			{
				ui.enabled = true;
				m_interacting = false;
				// Removes the object only if it is still in the world's list.
				if (Game.World.Objects.Contains(this))
					Game.World.RemoveObject(this);
			}				
		};
		
		m_interacting = true;
	}
		
	public override bool Interact()
	{		
		// Toggle the world UI on and off
		WorldUI ui = GameObject.Find("WorldUI").GetComponent<WorldUI>();
		// While the dialog is open, Interact keeps the world UI disabled and returns false. After
		// "Ok" clears m_interacting, Interact turns the UI back on and returns true.
		ui.enabled = !m_interacting; 
		return !m_interacting;
	}
	
	public override bool AutoInteraction (WorldParty party)
	{
		return true;
	}
	
	public override string Description
	{
		get 
		{
			return DialogText;
		}
	}	
}
