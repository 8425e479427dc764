/*
 * Describes one table column: its name, width, whether the header hides the name, and whether it
 * shows an icon. Format uses the Formatter delegate when one is set; otherwise it falls back to
 * DefaultFormatter, which switches on Name. Icon asks IconNameFormatter for a name and looks it up
 * in GameUI.Icons. It returns null when there is no formatter or the name is null.
 */
using System;

/// <summary>
/// Display the string version of the item for a given column.
/// </summary>
[System.Serializable]
public class HeaderColumn
{
	public string				Name;
	public float				Width;
	public bool					HideName;
	public bool					IsIconColumn;

	public delegate String FormatCallback (Item item);
	public delegate String IconCallback (Item item);
	
	public FormatCallback		Formatter;
	public IconCallback			IconNameFormatter;

	public String Format (Item item)
	{
		if (Formatter != null)
		{
			return Formatter (item);
		}
		return DefaultFormatter (item);
	}

	public String DefaultFormatter (Item item)
	{
		switch (Name)
		{
		case "Item": return item.Name;
		// "{0,5}" right-aligns the number in five characters; the Value column shows a third of
		// Price.
		case "Cost": return string.Format ("{0,5}", item.Price);
		case "Value": return string.Format ("{0,5}", item.Price / 3);
		// Blank for items that are not EquippableItem or whose Attack is 0; DEF follows the same
		// rule with Defense.
		case "ATK": return item is EquippableItem ? ((item as EquippableItem).State.Attack == 0 ? string.Empty : string.Format ("{0,3}", (item as EquippableItem).State.Attack)) : string.Empty;
		case "DEF": return item is EquippableItem ? ((item as EquippableItem).State.Defense == 0 ? string.Empty : string.Format ("{0,3}", (item as EquippableItem).State.Defense)) : string.Empty;
		case "Special": return string.Empty;
		}

		// Names with no case give an empty cell.
		return string.Empty;
	}

	public TextureAtlasEntry Icon (Item item)
	{
		TextureAtlasEntry icon = null;

		string iconName = String.Empty;
		if (IconNameFormatter != null)
		{
			iconName = IconNameFormatter (item);
			if (iconName != null)
				icon = GameUI.Icons.FindEntry (iconName);
		}

		return icon;
	}

}
