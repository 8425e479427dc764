/*
 * Building that adds its type's per-level production to the world resources each turn, and shows a
 * production dialog when selected. It does not call the base UpdateTurn, so no maintenance is
 * deducted.
 */
using UnityEngine;
using System;

public class BuildingProducer : Building
{
	public BuildingProducer()
	{
	}
	
	public BuildingProducer(Town town, ProductionBuildingType type) : base(town, type)
	{
	}

	public override void UpdateTurn()
	{
		ProductionBuildingType type = Type as ProductionBuildingType;
		// Levels past the table use its last entry: Production of length 3 at Level 5 uses index
		// 2.
		int clampedLevel = Mathf.Min(Level, type.Production.Length - 1);
		// Upgraded buildings produce more resources per turn
		Game.World.Resources += type.Production[clampedLevel];
	}

	public override bool OnSelected(TownUI ui)
	{
		Transform dialog = (GameObject.Instantiate(Type.Dialog) as UIDialog).transform;
		// The town UI stays disabled while the dialog is open. Pressing OK destroys the dialog and
		// enables the UI again.
		ui.enabled = false;
		dialog.GetComponent<FarmUI>().OnGuiCallback = delegate() {
			if(DefaultBuildingUI(ui))
			{
				GameObject.Destroy(dialog.gameObject);
				ui.enabled = true;
				return true;
			}
			return false;
		};
		
		ProductionBuildingType producer = Type as ProductionBuildingType;
		// The description is built on each call, so it reflects the current level after upgrades.
		dialog.GetComponent<FarmUI>().GetDescription = delegate() {
			int clampedLevel = Mathf.Min(Level, producer.Production.Length - 1);
			TownResources resource = producer.Production[clampedLevel];
			return "This buildng produces " + GameUIEx.GetTreasureDescription(resource, null, 0);
		};
		
		dialog.GetComponent<FarmUI>().Building = this;
		
		return true;
	}
}
