/*
 * Wraps GameUIEx.DrawList with no scroll bar to show one row per entry in Attributes. Clicking a
 * row over a column named "-" or "+" calls the decrement or increment callback with that row.
 * PlayerAttributeList builds one row per Attribute value, with its base taken from the character
 * when constructed. PlayerStateList builds five derived stat rows. Both subclasses format the
 * "Base" and "Change" columns, and any other column shows the row's name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Displays a list of the player's attributes or stats, with optional +/- columns to change them.
/// </summary>
public class PlayerStatList<T>
{
	public Character m_player;
	private int m_firstItem;
	private HeaderColumn[] m_columns;

	/// <summary>
	/// -1 means no row is selected; DrawList paints the row at this index yellow.
	/// </summary>
	private int m_selectedItem = -1;

	public System.Action<T>		OnIncrementAttribute;
	public System.Action<T>		OnDecrementAttribute;

	public System.Func<HeaderColumn, T, string> ColumnFormatter;
	public System.Func<HeaderColumn, T, TextureAtlasEntry> IconFormatter;

	public List<T>				Attributes;

	public PlayerStatList (Character player, HeaderColumn[] columns) {
		m_player = player;
		m_columns = columns;
	}

	public void Show (Rect rect)
	{
		// A null IconFormatter is replaced with one that returns null, so no icons are drawn.
		GameUIEx.DrawList<T>(GameUIEx.ListOptions.NoScrollBar, rect, m_columns, ColumnFormatter, IconFormatter == null ? (hc, ca) => null : IconFormatter,
		                     Attributes, ref m_firstItem, m_selectedItem, null,
		                     attr => {
			// A first click on a row selects it and, if the pointer is over a "-" or "+" column,
			// also applies that change at once.
			m_selectedItem = attr;
			int idx = GameUIEx.GetHeaderIndex(rect, m_columns, GameUI.MousePosition);
			if (idx != -1)
			{
				if (m_columns[idx].Name == "-" && OnDecrementAttribute != null)
					OnDecrementAttribute(Attributes[m_selectedItem]);
				else if (m_columns[idx].Name == "+" && OnIncrementAttribute != null)
					OnIncrementAttribute(Attributes[m_selectedItem]);
			}
		},
		attr => true,
		attr => {
			// DrawList calls this only for the already selected row, so Attributes[m_selectedItem]
			// is the clicked row; only the mouse x decides the column.
			int idx = GameUIEx.GetHeaderIndex(rect, m_columns, GameUI.MousePosition);
			if (idx != -1)
			{
				if (m_columns[idx].Name == "-" && OnDecrementAttribute != null)
					OnDecrementAttribute(Attributes[m_selectedItem]);
				else if (m_columns[idx].Name == "+" && OnIncrementAttribute != null)
					OnIncrementAttribute(Attributes[m_selectedItem]);
			}
		}
		);
	}
}

public class ModifiedAttribute
{
	public Attribute	Attribute;
	public int	Base;
	public int	Mod;
}

public class PlayerAttributeList : PlayerStatList<ModifiedAttribute>
{
	public PlayerAttributeList (Character player, HeaderColumn[] columns) : base(player, columns)
	{
		Attributes = new List<ModifiedAttribute> ();

		// Creates one row for each enum value below Attribute.Count.
		for (int i = 0; i < (int)Attribute.Count; ++i)
		{
			Attributes.Add (new ModifiedAttribute { Attribute = (Attribute)i, Base = player.Attributes.GetAttribute ((Attribute)i) } );
		}
		
		ColumnFormatter = AttributeFormatter;
	}

	string AttributeFormatter (HeaderColumn column, ModifiedAttribute attr)
	{
		switch (column.Name)
		{
		case "Base":
			return attr.Base.ToString ();
		case "Change":
			// The "+#" and "-#" sections print 2 as "+2" and -3 as "-3"; zero is shown as an empty
			// cell by the check before them.
			return attr.Mod != 0 ? attr.Mod.ToString ("+#;-#;0,3") : string.Empty;
		default:
			return PlayerInventoryHud.GetAttributeNameShort (attr.Attribute);
		}
	}
}

public class ModifiedState
{
	public string	Name;
	public int	Base;
	public int	Mod;

	public int GetValue (Character player)
	{
		switch (Name)
		{
		case "HP": return player.Stats.MaxHP;
		case "MP": return player.Stats.MaxMP;
		case "ATK": return player.Stats.Attack;
		case "DEF": return player.Stats.Defense;
		case "EVD": return player.Stats.Dodge;
		// Unknown names give 0.
		default: return 0;
		}
	}
}

public class PlayerStateList : PlayerStatList<ModifiedState>
{
	public PlayerStateList (Character player, HeaderColumn[] columns) : base(player, columns)
	{
		Attributes = new List<ModifiedState> ();

		Attributes.Add (new ModifiedState { Name = "HP", Base = player.Stats.MaxHP });
		Attributes.Add (new ModifiedState { Name = "MP", Base = player.Stats.MaxMP });
		Attributes.Add (new ModifiedState { Name = "ATK", Base = player.Stats.Attack } );
		Attributes.Add (new ModifiedState { Name = "DEF", Base = player.Stats.Defense } );
		Attributes.Add (new ModifiedState { Name = "EVD", Base = player.Stats.Dodge } );

		ColumnFormatter = AttributeFormatter;
	}

	string AttributeFormatter (HeaderColumn column, ModifiedState attr)
	{
		
		switch (column.Name)
		{
		case "Base":
			// The Base column reads the live value from the character, not the Base field stored
			// at construction.
			return attr.GetValue (m_player).ToString ();
		case "Change":
			return attr.Mod != 0 ? attr.Mod.ToString ("+#;-#;0,3") : string.Empty;
		default:
			return attr.Name;
		}
	}
}
