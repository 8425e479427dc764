/*
 * Dialog-driven pillar that trades required inventory items for artifacts. Accepting with every
 * required item removes those items, gives clones of the artifacts through a reward screen and
 * destroys the pillar. The reward callback reports the find to the MissionManager and can end the
 * adventure. Declining, or lacking an item, only deactivates the pillar until the player leaves
 * it.
 */
using System.Collections.Generic;
using System.Xml;

using UnityEngine;

public class ArtifactPillar : AdventureDialog
{
	public List<Item> Artifacts;
	public List<Item> RequiredItems;

	public bool EndMission = false;

	protected void Start() {
		base.Start();
		// Overrides the base Start's enabled = true, so the pillar starts disabled.
		enabled = false;
	}

	/// <summary>
	/// Matches on BaseName, so any item of that base counts. An empty list always passes.
	/// </summary>
	private bool HasRequiredItems() {
		foreach (Item item in RequiredItems)
		{
			if (null == Game.Inventory.Items.Find(i => i.BaseName == item.BaseName))
			{
				return false;
			}
		}
		return true;
	}

	protected override void Choice(string choice) {
		if (choice == "Yes" && HasRequiredItems()) {
			foreach (Item item in RequiredItems)
			{
				// RemoveAll takes every inventory item with a matching BaseName, so two items
				// sharing a base name are both lost.
				Game.Inventory.Items.RemoveAll(i => i.BaseName == item.BaseName);
			}

			// Get artifact
			List<Item> artifactClones = new List<Item>();
			foreach (Item art in Artifacts) {
				// Cloning hands out fresh items and leaves the pillar's templates untouched.
				artifactClones.Add(ItemGenerator.Instantiate<Item>(art));
			}
			m_turnManager.ShowReward("Treasure!", "You take the following from the pillar:", string.Empty, null, artifactClones, 0, () => 
			{
				// Needs a scene object named "AdventureManager" with a MissionManager.
				MissionManager missionMngr = GameObject.Find("AdventureManager").GetComponent<MissionManager>();
				missionMngr.FoundArtifact();

				if(EndMission) {
					m_turnManager.EndAdventure(AdventureResult.Completed);
				}
			});

			// Kill Self
			DestroyObject(gameObject);
			Active = false;
		}
		else {
			Active = false;
		}
	}

	/// <summary>
	/// Reactivating on exit lets a declined offer be shown again later.
	/// </summary>
	public override void OnPlayerExited(UnityEngine.GameObject player) {
		Active = true;
	}

	/// <summary>
	/// Items are stored as strings through ItemGenerator, artifacts first and then required items,
	/// matching WriteXml.
	/// </summary>
	public override void ReadXml(XmlReader reader) {
		base.ReadXml(reader);
		var artifactStrings = reader.Read<List<string>>();
		Artifacts = artifactStrings.ConvertAll(item => ItemGenerator.DeserializeItem(item));
		var reqItemStrings = reader.Read<List<string>>();
		RequiredItems = reqItemStrings.ConvertAll(item => ItemGenerator.DeserializeItem(item));
	}
	public override void WriteXml(XmlWriter writer) {
		base.WriteXml(writer);
		var artifactStrings = Artifacts.ConvertAll(item => ItemGenerator.SerializeItem(item));
		writer.Write(artifactStrings);
		// A null requirement list is written as an empty list, so it reads back empty rather than
		// null.
		var reqItemStrings = (RequiredItems ?? new List<Item>()).ConvertAll(item => ItemGenerator.SerializeItem(item));
		writer.Write(reqItemStrings);
	}
}
