/*
 * Shows a modal dialog from OnGUI while Active. The chosen option string goes to OnDone, and then
 * the object deactivates and destroys itself.
 */
using UnityEngine;

public class AdventureDialog : InteractiveObject  {

	public delegate void DoneCallback(string selection);
	public string Title;
	public string Text;
	public string[] Options;
	public DoneCallback OnDone;

	protected void Start() {
		base.Start();
		// Unity only calls OnGUI on enabled behaviours, so the dialog needs this to draw.
		enabled = true;
	}

	protected virtual void Choice(string choice) {

		if (OnDone != null)
		{
			OnDone(choice);
		}

		Active = false;
		Destroy(gameObject);
	}

	void OnGUI() {
		if (! Active) 
		{
			return;
		}

		GameUI.Setup();
		var selection = GameUI.ShowDialog(Title, Text, Options);
		if (selection != null)
		{
			Choice(selection);
		}
	}
}
