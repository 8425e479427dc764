/*
 * Awake stores the component in the static Instance, and the LineHeight, HeaderHeight and
 * ScrollBarWidth properties read from it, so they need an awakened instance. DrawList is an
 * immediate-mode table with an optional header row, variable-height rows, click selection and a
 * scroll bar. It is redrawn each OnGUI and reports clicks through callbacks. DrawInventory adapts
 * it to Items through HeaderColumn.Format and Icon. GetTreasureDescription builds a multi-line
 * reward text.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class GameUIEx : MonoBehaviour
{
	public static GameUIEx Instance;

	public float InventoryLineHeight = 8f;
	public float InventoryHeaderHeight = 12f;
	public float InventoryScrollBarWidth = 12f;
	public static float Padding = 2f;

	[System.Flags]
	public enum ListOptions
	{
		Default = 0,
		NoScrollBar = 1,
		AutoHideScrollBar = 2,
	};

	void Awake() {
		Instance = this;
	}

	public static float LineHeight { get { return Instance.InventoryLineHeight; } }
	public static float HeaderHeight { get { return Instance.InventoryHeaderHeight; } }
	public static float ScrollBarWidth { get { return Instance.InventoryScrollBarWidth; } }

	/// <summary>
	/// Returns the index of the column under the mouse position, or -1 if there is none.
	/// </summary>
	/// <param name='baseArea'>
	/// Area of the list.
	/// </param>
	/// <param name='columns'>
	/// Columns.
	/// </param>
	/// <param name='mousePos'>
	/// Mouse position.
	/// </param>
	public static int GetHeaderIndex(Rect baseArea, HeaderColumn[] columns, Vector2 mousePos)
	{
		// Only the x coordinate is tested. Example: with x 0, Padding 2 and widths 20 and 30,
		// mouse x 15 gives 0, 40 gives 1, and 60 gives -1.
		if (mousePos.x < baseArea.x || mousePos.x > baseArea.xMax)
			return -1;

		float cx = baseArea.x + Padding;

		for (int i = 0; i < columns.Count(); i++)
		{
			cx += columns[i].Width;
			
			if (mousePos.x < cx)
				return i;
		}

		return -1;
	}

	public static void DrawList<T>(ListOptions options, Rect baseArea, HeaderColumn[] columns, System.Func<HeaderColumn, T, string> Formatter, System.Func<HeaderColumn, T, TextureAtlasEntry> IconCallback, List<T> inventory, ref int firstItem, int selectedItem, System.Action<HeaderColumn> onHeaderSelected, System.Action<int> onItemSelected, System.Predicate<T> canItemBeSelected, System.Action<T> onItemUsed)
	{
		GUI.color = Color.white;

		GUI.Box(baseArea, string.Empty);

		float cy = baseArea.y + Padding;

		// The header row is drawn only if at least one column shows its name; otherwise rows start
		// just below the top padding.
		bool hasNames = columns.Any(clm => !clm.HideName);

		if (hasNames)
		{
			// Header
			float cx = baseArea.x + Padding;
			foreach (var column in columns)
			{
				Rect columnRect = new Rect(cx, cy, column.Width, HeaderHeight);

				if (onHeaderSelected != null)
				{
					// A header click calls the callback and returns at once, so the rows are not
					// drawn that frame.
					if (columnRect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0))
					{
						onHeaderSelected(column);
						return;
					}
				}

				if (!column.HideName)
				{
					GameUI.Label(columnRect, column.Name);
				}

				cx += column.Width;
			}

			cy += HeaderHeight;
		}

		// An empty list stops after the header, leaving firstItem unchanged and drawing no scroll
		// bar.
		if (inventory.Count() == 0)
			return;

		// Calculate the height of each line
		float[] lineOffsets = new float[inventory.Count()];
		float[] lineHeights = new float[inventory.Count()];
		for (int i = 0; i < inventory.Count(); i++)
		{
			// Each row is as tall as the tallest of LineHeight, its text heights and its fitted
			// icon heights.
			float height = LineHeight;

			foreach (var column in columns)
			{
				if (column.IsIconColumn)
				{
					if (IconCallback != null)
					{
						TextureAtlasEntry entry = IconCallback(column, inventory[i]);
						if (entry != null)
						{
							var fitRect = GameUI.CenterRect(entry.Rect.width, entry.Rect.height, column.Width, LineHeight);
							height = Mathf.Max(fitRect.height, height);
						}
					}
				}
				else
				{
					float textHeight = GameUI.MeasureTextHeight(Formatter(column, inventory[i]), column.Width);
					height = Mathf.Max(textHeight, height);
				}
			}

			if (i > 0)
				lineOffsets[i] = lineOffsets[i-1] + height;

			lineHeights[i] = height;
		}

		// Do the scrolling stuff
		int numItemsOnPage = 0;
		float dy = 0f;
		// Counts rows from firstItem that fit whole below the header. Example: 30 pixels free and
		// heights 8, 8, 12, 8 give running totals 8, 16, 28 and 36, so 3 rows fit.
		for (int i = firstItem; i < inventory.Count(); i++)
		{
			dy += lineHeights[i];

			if (baseArea.yMax - cy >= dy)
				numItemsOnPage++;
		}

		// Finds the smallest start index from which all remaining rows fit. With the same heights,
		// index 1 sums to 28 and fits, but index 0 sums to 36, so maxFirstItem is 1.
		int maxFirstItem = inventory.Count() - 1;
		for (int i = inventory.Count() - 1; i >= 0; i--)
		{
			float d = 0;
			for (int k = i; k < inventory.Count(); k++)
				d += lineHeights[k];

			if (d > baseArea.yMax - cy)
				break;

			maxFirstItem = i;
		}

		int lastItemToDraw = firstItem + numItemsOnPage - 1;

		for (int i = firstItem; i <= lastItemToDraw; i++)
		{
			float cx = baseArea.x + Padding;

			bool canBeSelected = canItemBeSelected != null && canItemBeSelected(inventory[i]);

			float h = lineHeights[i];

			Rect selectionRect = new Rect(cx, cy, baseArea.width, h);

			// A click on the selected row calls onItemUsed; otherwise it calls onItemSelected.
			// Either call returns early, but a null callback lets drawing continue.
			if (canBeSelected && selectionRect.Contains(GameUI.MousePosition) && GameUI.GetMouseButtonUp(0))
			{
				GameUI.Click();
				if (selectedItem == i)
				{
					if (onItemUsed != null)
					{
						onItemUsed(inventory[i]);
						return;
					}
				}
				else
				{
					if (onItemSelected != null)
					{
						onItemSelected(i);
						return;
					}
				}
			}

			// Yellow marks the selected row, green a selectable row under the mouse, white other
			// selectable rows, and gray rows that cannot be selected.
			if (selectedItem == i)
				GUI.color = Color.yellow;
			else if (canBeSelected)
			{
				if (selectionRect.Contains(GameUI.MousePosition))
					GUI.color = Color.green;
				else
					GUI.color = Color.white;
			}
			else
				GUI.color = Color.gray;

			foreach (var column in columns)
			{
				if (column.IsIconColumn)
				{
					if (IconCallback != null)
					{
						TextureAtlasEntry entry = IconCallback(column, inventory[i]);
						if (entry != null)
						{
							// The icon is centred within the column width and LineHeight, not the
							// full row height, then offset to the cell's origin.
							Rect iconRect = GameUI.CenterRect(entry.Rect.width, entry.Rect.height, column.Width, LineHeight);
							iconRect.x += cx;
							iconRect.y += cy;
							GUI.DrawTextureWithTexCoords(iconRect, GameUI.Icons.Texture, entry.UvRect);
						}
					}
				}
				else
				{
					GameUI.Label(new Rect(cx, cy, column.Width, h), Formatter(column, inventory[i]));
				}

				cx += column.Width;
			}

			cy += lineHeights[i];

			GUI.color = Color.white;
		}

		bool hideScrolling = false;
		// AutoHideScrollBar hides the bar only when every row fits, and NoScrollBar always hides
		// it; a hidden bar resets scrolling to the top.
		hideScrolling = hideScrolling || inventory.Count <= numItemsOnPage && (options & ListOptions.AutoHideScrollBar) != 0;
		hideScrolling = hideScrolling || (options & ListOptions.NoScrollBar) != 0;

		if (hideScrolling)
		{
			firstItem = 0;
		}
		else
		{
			// With a thumb size of 1 and a range of 0 to maxFirstItem + 1, the value spans 0 to
			// maxFirstItem; the cast truncates it to a row index.
			firstItem = (int)GUI.VerticalScrollbar(new Rect(baseArea.xMax + Padding, baseArea.y + HeaderHeight, ScrollBarWidth, baseArea.height - HeaderHeight), firstItem, 1.0f, 0f, maxFirstItem + 1);
		}
	}

	public static void DrawInventory(Rect inventoryRect, HeaderColumn[] columns, List<Item> inventory, ref int firstItem, int selectedItem, System.Action<HeaderColumn> onHeaderSelected, System.Action<int> onItemSelected, System.Predicate<Item> canItemBeSelected, System.Action<Item> onItemUsed)
	{
		DrawList<Item>(ListOptions.Default, inventoryRect, columns,
		   (column, item) => column.Format(item), 
		   (column, item) => column.Icon(item), 
		   inventory, ref firstItem, selectedItem, onHeaderSelected, onItemSelected, canItemBeSelected, onItemUsed
		);

	}

	public static string GetTreasureDescription(TownResources resources, List<Item> items, int xp)
	{
		string s = string.Empty;
		
		// Adds a line only for positive XP, Gold and Crystal amounts; null resources or items are
		// skipped, and an empty string means nothing was found.
		if (xp > 0)
			s += xp + " XP\n";
		
		if (resources != null)
		{
			s +=	(resources.Gold > 0 ? resources.Gold + " Gold\n" : string.Empty) +
					(resources.Crystal > 0 ? resources.Crystal + " Crystal\n" : string.Empty);
		}
		
		if (items != null)
		{
			foreach (var item in items)
			{
				// Stackable items are listed by BaseName, and other items by Name.
				if (item.Stackable)
					s += item.BaseName + "\n";
				else
					s += item.Name + "\n";
			}
		}
		
		return s;
	}

}
