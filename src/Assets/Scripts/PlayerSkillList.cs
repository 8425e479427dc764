/*
 * Draws the player's skills as a list showing each skill's name. It keeps the selected row and the
 * first visible row between frames, and reports a selection or a use through the two callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerSkillList
{
	private HeaderColumn[] m_columns;
	/// <summary>
	/// First visible row; DrawList receives it by ref and updates it as the list scrolls.
	/// </summary>
	private int m_firstItem;
	private int m_selectedItem = -1;

	public System.Action<Skill>	OnUsed;
	public System.Action<int>	OnSelected;

	public List<Skill>			Skills;

	public PlayerSkillList (Character player, HeaderColumn[] columns) {
		// Holds the character's own list rather than a copy, so changes to it show on the next
		// draw.
		Skills = player.Skills;
		m_columns = columns;
	}

	public void Show (Rect listRect, Rect textRect, bool showDescription)
	{
		GameUIEx.DrawList<Skill>(GameUIEx.ListOptions.Default, listRect, m_columns, (column, skill) => skill.Name, null,
		                     Skills, ref m_firstItem, m_selectedItem, null,
		                     item => {
			m_selectedItem = item;
			if (OnSelected != null)
				OnSelected(item);
		},
		skill => true,
		skill => {
			if (OnUsed != null)
				OnUsed(skill);
		}
		);

		// -1 means no selection; ClearSelection sets it back to -1.
		if (showDescription && m_selectedItem != -1)
			GUI.TextArea(textRect, Skills[m_selectedItem].Description);
	}

	public void ClearSelection ()
	{
		m_selectedItem = -1;
	}
}
