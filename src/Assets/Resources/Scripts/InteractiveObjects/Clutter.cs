/*
 * ClickableObject caches the TurnManager on the "AdventureManager" object in Awake. Clutter is a
 * loot container that rolls gold, crystal and at most one item on Start, scaled by dungeon level,
 * unless ReadXml already restored its loot. Clicking it during adventure mode, unpaused and within
 * range, counts as the player's action, shows the reward and destroys the object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using UnityEngine;
using System;

public class ClickableObject : SerializableDungeonComponent
{
	protected TurnManager m_turnManager;
	
	protected void Awake() {
		m_turnManager = GameObject.Find("AdventureManager").GetComponent<TurnManager>();
	}
}

public class Clutter : ClickableObject
{
	public TownResources BaseResources;
	public float ResourcesPerLevel;
	public List<Item> Items;
	public int ItemLevelDivisor;
	private TownResources m_resources;
	private ItemList m_items;

	/// <summary>
	/// Walks up the parent chain until it finds a Dungeon component.
	/// </summary>
	private Dungeon FindDungeon(Transform t) {
		Dungeon d = t.GetComponent<Dungeon>();
		if(d == null) {
			d = FindDungeon(t.parent);
		}
		return d;
	}

	protected void Start() {
		Dungeon mydungeon = FindDungeon(transform.parent);
		// Non-null items mean loot came from a save, so it is not rolled again. Level + 1 makes a
		// level-0 dungeon roll as level 1.
		if(m_items == null) {
			ChooseTreasure(mydungeon.Level + 1);
		}
	}

	private void ChooseTreasure(int level) {
		float randomness = 0.33333333333f;
		// Gold is drawn within ±1/3 of Gold * level * ResourcesPerLevel and truncated. Example: 10
		// gold, level 3 and rate 2 give a base of 60, drawn from 40 to 80.
		float baseGold = BaseResources.Gold * level * ResourcesPerLevel;
		float rGold = UnityEngine.Random.Range(baseGold * (1.0f - randomness), baseGold * (1.0f + randomness));
		m_resources = new TownResources() {
			Gold = (int)rGold,
			Crystal = Mathf.CeilToInt(BaseResources.Crystal + BaseResources.Crystal * ResourcesPerLevel * level),
		};
		m_items = new ItemList();
		if(Items.Count > 0) {
			// Items qualify when Level <= level / ItemLevelDivisor in integer division; level 5
			// with divisor 2 allows up to level 2.
			var itemsForLevel = 
				from i in Items
				where i.Level <= (level / ItemLevelDivisor)
				select i;
			Item item = null;
			if(itemsForLevel.Count() > 0) {
				item = ItemGenerator.Instantiate<Item>(RandomEx.FromArray(itemsForLevel));
			}
			else {
				// With no qualifying item, the first listed item is used, so a non-empty list
				// always yields one item.
				item = ItemGenerator.Instantiate<Item>(Items[0]);
			}
			m_items.Items.Add(item);
		}

		Debug.Log("Treasure: " + m_resources.Gold + "G, " + String.Join(", ", m_items.Items.ConvertAll(i => i.ToString()).ToArray()));
	}

	private void OnMouseUpAsButton() {
		if(m_turnManager.Mode == TurnManager.TurnModes.Adventure && !m_turnManager.Paused) {
			Transform player = Dungeon.Instance.GetActivePlayer();
			Vector3 pos = player.position;
			// The clutter's height is flattened to 0. Cells one step away (1.0) and diagonal
			// (about 1.41) are within 1.9; two steps (2.0) are not.
			float dist = Vector3.Distance(pos, new Vector3(transform.position.x, 0f, transform.position.z));

			Debug.Log("Distance " + dist);
			if(dist <= 1.9f) { 
				m_turnManager.UserActed();
				Debug.Log("Clutter Opened " + transform.position);

				m_turnManager.ShowReward("Treasure!", m_resources, m_items.Items, 0);
				Game.TreasureFound();
				Destroy(gameObject);

			}
			else {
				Debug.Log("Clutter too far to open " + transform.position);
			}
		}
	}

	/// <summary>
	/// Resources are read before items, in the same order WriteXml uses.
	/// </summary>
	public override void ReadXml(XmlReader reader) {
		base.ReadXml(reader);
		m_resources = reader.Read<TownResources>();
		m_items = reader.Read<ItemList>();
	}
	public override void WriteXml(XmlWriter writer) {
		base.WriteXml(writer);
		writer.Write(m_resources);
		writer.Write(m_items);
	}
}
