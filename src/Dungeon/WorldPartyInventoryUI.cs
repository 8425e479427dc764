/*
 * Shows a party inventory dialog on top of a PlayerInventoryHud on the same object. Party must be
 * set before Start, which selects the first active member. Each frame draws member profiles, two
 * per row. Clicking the selected profile or Ok reports "Ok", and clicking another profile switches
 * the selection. Every way out clears Active on the active members and destroys the dialog.
 */
using System.Linq;
using UnityEngine;

public class WorldPartyInventoryUI : MonoBehaviour
{
	public delegate void DoneCallback(string result);
	public DoneCallback OnDone;
	
	public WorldParty Party;
	private PlayerInventoryHud m_inventory;

	public string[] Options { get; set; }

	private void Start()
	{
		m_inventory = GetComponent<PlayerInventoryHud>();
		m_inventory.SelectedCharacter = (Character)Party.Party.ActiveMembers.First();
		m_inventory.SelectedCharacter.Active = true;
		m_inventory.enabled = true;
	}

	private void OnGUI()
	{
		GameUI.Setup();
		
		var party = Party.Party;
		for (var i = 0; i < party.Members.Count; i++)
		{
			var profile = party.Members[i] as Character;
			
			// Even indices sit at x 0 and odd ones at the right edge; index 3 is in row 1.
			var col = i % 2;
			var row = i / 2;
			
			var valid = profile != null;
			if (GameUI.DrawBattleProfile(
				profile, 
				col * (GameUI.ScreenWidth - GameUI.BattleProfileWidth), 
				row * GameUI.BattleProfileHeight, 
				valid))
			{
				if (profile.Active)
				{
					if (OnDone != null) OnDone("Ok");
					foreach (var p in party.ActiveMembers) p.Active = false;
					Destroy(gameObject);
				}
				else
				{
					foreach(var p in party.ActiveMembers) p.Active = false;					
					m_inventory.SelectedCharacter = profile;
					profile.Active = true;
				}
			}
		}
				
		if (GameUI.Button(
			GameUI.ScreenWidth - GameUI.ButtonSpacing - GameUI.ButtonWidth - GameUI.BattleProfileWidth, 0.0f, 
			GameUI.IconTypes.Ok))
		{
			if (OnDone != null) OnDone("Ok");
			foreach (var p in party.ActiveMembers) p.Active = false;
			Destroy(gameObject);
		}

		// the caller's options, left of Ok: each ends the dialog, then hands its name on as the result
		for (var i = 0; Options != null && i < Options.Length; i++)
		{
			// The i + 2 factor skips the Ok slot, so option 0 sits one button step to its left.
			if (GameUI.Button(
				GameUI.ScreenWidth - (GameUI.ButtonSpacing + GameUI.ButtonWidth) * (i + 2) - GameUI.BattleProfileWidth, 0.0f,
				Options[i]))
			{
				foreach (var p in party.ActiveMembers) p.Active = false;
				enabled = false;
				Destroy(gameObject);
				// Destroy takes effect at frame end, and the return stops any more buttons being
				// drawn.
				if (OnDone != null) OnDone(Options[i]);
				return;
			}
		}
	}
}
