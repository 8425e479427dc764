/*
 * Loads item templates from Resources folders on first use, caches them in static arrays, and
 * hands out copies made through Instantiate. GenerateItem looks a name up across the item, weapon,
 * armor and accessory pools. The random generators pick a level and a pool, clone a template, and
 * may enchant equippable results with modifiers that also raise the price. SerializeItem writes an
 * item as a '|'-separated string of type and base name, stack count and modifier names.
 * DeserializeItem rebuilds the item from that string by name lookup, stack count and reapplying
 * each modifier.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ItemGenerator
{
	/// <summary>
	/// Highest level the random generators clamp to, so levels run from 0 to 4.
	/// </summary>
	public const int MaxItemLevel = 4;

	/// <summary>
	/// Template caches stay null until the matching getter first runs, and nothing in this class
	/// resets them.
	/// </summary>
	private static Weapon[] s_weapons = null;
	private static Armor[] s_armor = null;
	private static EquippableItem[] s_accessories = null;
	private static Item[] s_items = null;
	private static Item[] s_allItems = null;

	/// <summary>
	/// Builds "TypeName:BaseName", then "|#count" for stackable items, then "|name" for each
	/// modifier in list order; for example, a stackable item with count 3 gives "Item:Potion|#3".
	/// </summary>
	public static string SerializeItem(Item item)
	{
		string id = item.GetType().ToString() + ":" + item.BaseName;

		// An empty base name is only logged, and the string is still returned.
		if(string.Empty == item.BaseName)
		{
			Debug.LogError("Unknown item " + id);
		}

		// stack count
		if(item.Stackable)
		{
			id = id + "|#" + item.StackCount;
		}

		EquippableItem ei = item as EquippableItem;
		if(null != ei && null != ei.Modifiers)
		{
			foreach(EquipmentModifier mod in ei.Modifiers)
			{
				id = id + "|" + mod.Name;
			}
		}

		return id;
	}

	/// <summary>
	/// The text between ':' and the first '|' is the base name, and each later segment is either
	/// '#count' or a modifier name. Tracing "Weapon:Sword|#2|Keen": colSplit is 6, modSplit is 12,
	/// the name is Substring(7, 5), which is "Sword", and the segments are "#2" and "Keen".
	/// </summary>
	public static Item DeserializeItem(string id)
	{
		// find base item
		int colSplit = id.IndexOf(':');

		string itemName;
		// If there is no colon, colSplit is -1, so the search and the name both start at index 0.
		int modSplit = id.IndexOf('|', colSplit + 1);
		bool hasMods = modSplit != -1;
		if(-1 == modSplit)
		{
			// no mods
			itemName = id.Substring(colSplit + 1);
		}
		else
		{
			// mods
			itemName = id.Substring(colSplit + 1, modSplit - colSplit - 1);
		}

		// The lookup uses the name alone through GenerateItem, so the type prefix plays no part;
		// an unknown name is logged and yields null.
		Item item = GenerateItem(itemName);
		if(null == item)
		{
			Debug.LogError("Unknown item " + id);
			return null;
		}

		// find mods
		if(hasMods)
		{
			// idx holds the start of the next segment and becomes -1 after the last one, which
			// ends the loop.
			for(int idx = modSplit + 1; idx != -1; )
			{
				string mod;
				int prevIdx = idx;
				idx = id.IndexOf('|', idx);
				if(-1 == idx)
				{
					mod = id.Substring(prevIdx);
				}
				else
				{
					mod = id.Substring(prevIdx, idx - prevIdx);
					// Step past the '|' so the next search starts inside the following segment.
					idx++;
				}

				// '#' marks the stack count written by SerializeItem; any other segment is a
				// modifier name and needs an equippable item.
				if(mod[0] == '#')
				{
					item.StackCount = int.Parse(mod.Substring(1));
				}
				else
				{
					// SingleOrDefault throws if two modifiers share this name.
					EquipmentModifier em = EquipmentModifier.GetModifiers().SingleOrDefault(m => m.Name == mod);
					if(null == em)
					{
						Debug.LogError("Unknown modifier '" + mod + "' on '" + id + "'");
						// Parsing stops at the first unknown modifier; the modifiers added before
						// it stay applied, and the partly rebuilt item is still returned.
						break;
					}
					((EquippableItem)item).Modifiers.Add(em);

					// Each modifier is added and applied right away, one segment at a time.
					em.Apply((EquippableItem)item);
				}
			}
		}

		return item;
	}

	/// <summary>
	/// Instantiate the specified template - with necessary stuff filled out.
	/// </summary>
	/// <param name="template">Template.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T Instantiate<T>(Item template) where T : Item
	{
		// A null template yields null, which GenerateItem and the random generators pass straight
		// through when no template matched.
		if(null == template)
		{
			return null;
		}

		T item = UnityEngine.Object.Instantiate(template) as T;
		// Copying the template's name back removes the "(Clone)" suffix Unity adds, so BaseName
		// matches the key that GenerateItem and DeserializeItem look up.
		item.BaseName = template.name;
		item.name = template.name;
		return item;
	}

	/// <summary>
	/// Weapon templates load on the first call; BaseName is set on the loaded assets themselves,
	/// and later lookups and clones compare against it.
	/// </summary>
	public static Weapon[] GetWeapons()
	{
		if(null == s_weapons)
		{
			var weapons = Array.ConvertAll(Resources.LoadAll("Items/Weapons", typeof(Weapon)), o => (Weapon)o);
			foreach(var weapon in weapons)
			{
				weapon.BaseName = weapon.name;
			}
			s_weapons = weapons;
		}

		return s_weapons;
	}

	public static Weapon GenerateWeapon(string type)
	{
		var weapon = Array.Find(GetWeapons(), w => w.BaseName == type);
		return Instantiate<Weapon>(weapon);
	}

	/// <summary>
	/// Uses the same lazy loading and BaseName setup as GetWeapons, for armor.
	/// </summary>
	public static Armor[] GetArmor()
	{
		if(null == s_armor)
		{
			var armor = Array.ConvertAll(Resources.LoadAll("Items/Armor", typeof(Armor)), o => (Armor)o);
			foreach(var a in armor)
			{
				a.BaseName = a.name;
			}
			s_armor = armor;
		}

		return s_armor;
	}

	public static Armor GenerateArmor(string type)
	{
		var armor = Array.Find(GetArmor(), w => w.BaseName == type);
		return Instantiate<Armor>(armor);
	}


	/// <summary>
	/// Accessories load as EquippableItem, so EnchantItem gives them the Accessory modifier type.
	/// </summary>
	public static EquippableItem[] GetAccessories()
	{
		if(null == s_accessories)
		{
			var accessories = Array.ConvertAll(Resources.LoadAll("Items/Accessories", typeof(EquippableItem)), o => (EquippableItem)o);
			foreach(var a in accessories)
			{
				a.BaseName = a.name;
			}
			s_accessories = accessories;
		}

		return s_accessories;
	}

	public static Item[] GetItems()
	{
		if(null == s_items)
		{
			var items = Array.ConvertAll(Resources.LoadAll("Items/Item", typeof(Item)), o => (Item)o);
			foreach(var i in items)
			{
				i.BaseName = i.name;
			}
			s_items = items;
		}

		return s_items;
	}

	public static Item[] GetAllItems()
	{
		if(null == s_allItems)
		{
			// Everything under Items loads here without setting BaseName; random picks from this
			// pool get BaseName from Instantiate on the copy.
			s_allItems = Array.ConvertAll(Resources.LoadAll("Items", typeof(Item)), o => (Item)o);
		}

		return s_allItems;
	}

	/// <summary>
	/// Searches plain items first, then weapons, armor and accessories, and clones the first
	/// template whose BaseName matches; with no match it returns null.
	/// </summary>
	public static Item GenerateItem(string type)
	{
		Item item = Array.Find(GetItems(), w => w.BaseName == type);
		if(null == item)
		{
			item = Array.Find(GetWeapons(), w => w.BaseName == type);
		}
		if(null == item)
		{
			item = Array.Find(GetArmor(), w => w.BaseName == type);
		}
		if(null == item)
		{
			item = Array.Find(GetAccessories(), w => w.BaseName == type);
		}
		return Instantiate<Item>(item);
	}

	/// <summary>
	/// Integer Random.Range excludes the upper bound, so maxLevel + 1 makes the range inclusive; a
	/// magic quality of 0 rolls no enchantments.
	/// </summary>
	public static Item GenerateRandomItem(int minLevel, int maxLevel)
	{
		return GenerateRandomItem(UnityEngine.Random.Range(minLevel, maxLevel + 1), 0.0f);
	}

	public static Item GenerateRandomItem(int level)
	{
		return GenerateRandomItem(level, 0.0f);
	}
	
	/// <summary>
	/// Adds numEnchantments new random modifiers whose type flag matches the item kind, then
	/// applies every modifier in the list and scales the price; items that are not equippable are
	/// left unchanged.
	/// </summary>
	public static void EnchantItem(Item item, int minEnchantmentLevel, int maxEnchantmentLevel, int numEnchantments)
	{
		EquippableItem ei = item as EquippableItem;
		if(null == ei)
		{
			return;
		}

		for(int i = 0; i < numEnchantments; ++i)
		{
			EquipmentModifierType modType = EquipmentModifierType.None;
			if(ei is Armor)
			{
				modType = EquipmentModifierType.Armor;
			}
			else if(ei is Weapon)
			{
				modType = EquipmentModifierType.Weapon;
			}
			else
			{
				modType = EquipmentModifierType.Accessory;
			}
			// Integer Range excludes the maximum unless both bounds are equal: Range(0, 2) gives 0
			// or 1, and Range(0, 0) gives 0.
			int modLevel = UnityEngine.Random.Range(minEnchantmentLevel, maxEnchantmentLevel);

			// generate
			EquipmentModifier mod = null;
			// Redraws until the modifier is not already on the item, so each one added is new.
			do
			{
				mod = RandomEx.FromArray(EquipmentModifier.GetModifiers().Where(m => m.Level == modLevel && 0 != (m.Type & modType)));
			} while(ei.Modifiers.Contains(mod));
			ei.Modifiers.Add(mod);
		}

		// remove duplicates
		ei.Modifiers = ei.Modifiers.Distinct().ToList();

		// apply
		float priceMod = 1.0f;
		// Applies all modifiers on the item, including any it had before this call, and multiplies
		// the price by 1.7^(level+1) for each one.
		foreach(var mod in ei.Modifiers)
		{
			mod.Apply(ei);
			priceMod *= Mathf.Pow(1.7f, mod.Level+1);
		}

		// Example: a price of 100 with a level 0 and a level 1 modifier gives 100 × 1.7 × 2.89 =
		// 491.3, which rounds to 491.
		item.Price = Mathf.RoundToInt(item.Price * priceMod);
	}

	/// <summary>
	/// Clamps the level to 0..MaxItemLevel and draws only from accessory templates of exactly that
	/// level.
	/// </summary>
	public static Item GenerateRandomAccessory(int level, float magicQuality)
	{
		level = Mathf.Clamp(level, 0, MaxItemLevel);
		IEnumerable<Item> accessories = GetAccessories().Where(i => i.Level == level);
		return GenerateRandomItem(level, magicQuality, accessories);
	}

	public static Item GenerateRandomArmor(int level, float magicQuality)
	{
		level = Mathf.Clamp(level, 0, MaxItemLevel);
		IEnumerable<Item> armor = GetArmor().Where(i => i.Level == level && i is Armor);
		return GenerateRandomItem(level, magicQuality, armor);
	}

	public static Item GenerateRandomWeapon(int level, float magicQuality)
	{
		level = Mathf.Clamp(level, 0, MaxItemLevel);
		IEnumerable<Item> weapons = GetWeapons().Where(i => i.Level == level && i is Weapon);
		return GenerateRandomItem(level, magicQuality, weapons);
	}

	public static Item GenerateRandomItem(int level, float magicQuality)
	{
		return GenerateRandomItem(level, level, magicQuality);
	}

	/// <summary>
	/// Picks a level in [minLevel, maxLevel), or minLevel when the two are equal, then a category:
	/// rolls 0-1 give weapons, 2-4 armor and 5 any item, that is 2/6, 3/6 and 1/6.
	/// </summary>
	public static Item GenerateRandomItem(int minLevel, int maxLevel, float magicQuality)
	{
		int level = UnityEngine.Random.Range(minLevel, maxLevel);
		level = Mathf.Clamp(level, 0, MaxItemLevel);

		int itemType = UnityEngine.Random.Range(0, 6);
		switch(itemType)
		{
		case 0: // weapon
		case 1:
			return GenerateRandomItem(level, magicQuality, GetWeapons().Where(i => i.Level == level));
		case 2: // armor
		case 3:
		case 4:
			return GenerateRandomItem(level, magicQuality, GetArmor().Where(i => i.Level == level));
		case 5: // item
		default:
			IEnumerable<Item> items = GetAllItems().Where(i => i.Level == level);
			return GenerateRandomItem(level, magicQuality, items);
		}
	}

	/// <summary>
	/// Clones a random template from items; for an equippable result, it rolls the number of
	/// enchantments against thresholds scaled by magicQuality.
	/// </summary>
	public static Item GenerateRandomItem(int level, float magicQuality, IEnumerable<Item> items)
	{
		Item baseItem = RandomEx.FromArray(items);
		Item item = Instantiate<Item>(baseItem);
		if(item is EquippableItem)
		{
			int enchantments = 0;
			// Integer division: level 4 gives 2, so modifier levels are 0 or 1; levels 0 and 1
			// give 0, which allows only level 0.
			int maxLevel = (2 * level) / 3;
			// With magicQuality 1, the roll gives three enchantments 5% of the time, two 20%, one
			// 25% and none 50%; with 2, nearly every roll gets at least one, and with 0 none do.
			float quality = UnityEngine.Random.value;
			if(quality < 0.05f * magicQuality)
			{
				enchantments = 3;
			}
			else if(quality < 0.25f * magicQuality)
			{
				enchantments = 2;
			}
			else if(quality < 0.5f * magicQuality)
			{
				enchantments = 1;
			}

			if(enchantments > 0)
			{
				EnchantItem(item, 0, maxLevel, enchantments);
			}
		}
		Debug.Log(string.Format("Generate item: {0}, Magic {1} %: {2}", level, magicQuality * 100.0f, item.Name));
		return item;
	}
}
