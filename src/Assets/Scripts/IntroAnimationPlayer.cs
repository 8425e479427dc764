/*
 * Reads a text script line by line and turns each line into an IntroEvent instance parented under
 * this player. Lines starting with "[" are commands of the form "[name:parameter]", and any other
 * line becomes a "Text" event. Update counts ClipTime down and runs lines while it is at or below
 * zero and the player is not paused. Only a text line resets ClipTime, to the text event's Length,
 * so consecutive commands all run in the same frame. A mouse click in OnGUI skips ahead by zeroing
 * ClipTime and every child event's Length.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Intro command.
/// </summary>
[System.Serializable]
public class IntroCommand
{
	public string Command;
	public IntroEvent Event;
}

public class IntroAnimationPlayer : MonoBehaviour
{
	public float ClipSpeed = 3.0f;
	public bool	Paused = false;
	public List<IntroCommand> Commands;
	public List<Transform> Parts;
	public TextAsset Script;

	public Rect TextRect;

	public float ClipTime;

	private int	m_currentCommand;
	private string[]	m_commands;

	void Start ()
	{
		m_commands = Script.text.Split('\n');
		// Trimming removes a trailing '\r' from CRLF files; a blank line trims to empty and is
		// then played as an empty Text event.
		m_commands = System.Array.ConvertAll(m_commands, s => s.Trim());
		m_currentCommand = 0;

		ClipTime = 0;
	}

	bool HasCommands { get { return m_currentCommand < m_commands.Count(); } }

	void Update ()
	{
		if (Paused)
			return;

		ClipTime -= Time.deltaTime;

		// Paused is rechecked on each pass because a Wait event's Begin sets it during
		// ExecuteCommand, and the loop must stop right there.
		while (!Paused && HasCommands && ClipTime <= 0)
		{
			string line = m_commands[m_currentCommand];
			++m_currentCommand;

			if (line.StartsWith("["))
			{
				Debug.Log("Command " + line);
				// Drops the first and last characters, so the line must end with "]". For example,
				// "[Image:logo]" becomes command "Image" and parameter "logo"; only the first
				// colon splits, so the parameter may contain more colons.
				line = line.Substring(1, line.Length - 2);
				int colon = line.IndexOf(':');

				string command = line;
				string parameter = string.Empty;

				if (colon != -1)
				{
					command = line.Substring(0, colon);
					parameter = line.Substring(colon + 1);
				}

				ExecuteCommand(command, parameter);
			}
			else
			{
				IntroEvent evt = ExecuteCommand("Text", line);
				ClipTime = evt.Length;
			}
		}
	}

	void OnGUI ()
	{
		GameUI.Setup ();

		if (GameUI.GetMouseButtonUp (0)) 
		{
			ClipTime = 0;
			IntroEvent[] events = GetComponentsInChildren<IntroEvent>();
			
			foreach (IntroEvent eventComponent in events)
				eventComponent.Length = 0;
		}
	}

	IntroEvent ExecuteCommand (string command, string parameter)
	{
		// Matches the first entry whose Command equals the name; if none matches, no event is
		// created and null is returned.
		IntroCommand execCommand = Commands.Find (c => c.Command == command);

		if (execCommand != null)
		{
			IntroEvent instance = Instantiate(execCommand.Event) as IntroEvent;
			// The parent must be set before Begin, since IntroEvent.Begin finds the player through
			// transform.parent.
			instance.transform.parent = transform;
			instance.Begin(command, parameter);
			return instance;
		}

		return null;
	}
}
