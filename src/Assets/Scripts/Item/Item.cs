/*
 * An asset-based item whose Name is its asset name; the icon key is "icon_" plus the lower-case
 * runtime type name, so a Weapon gives "icon_weapon".
 */
using UnityEngine;

public class Item : ScriptableObject
{
	public string BaseName;
	public int Price;
	public int Level;
	public bool Stackable;
	public int StackCount;

	public string Name
	{
		get { return name; }
	}

	public virtual string GetIconType()
	{
		return "icon_" + GetType().Name.ToLower();
	}
}
