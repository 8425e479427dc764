/// <summary>
/// An empty lot. Selecting it opens a construction dialog tied to this lot's index. Picking a type
/// has the town construct that building at the same index, and the UI instantiates it at that lot's
/// location. The callback draws the usual buttons and closes the dialog on OK.
/// </summary>
public class BuildingEmpty : Building
{
	public BuildingEmpty()
	{
	}
	
	public BuildingEmpty(Town town, BuildingType type) : base(town, type)
	{
	}
	
	public override bool OnSelected(TownUI ui)
	{
		ConstructionUI dialog = UIManager.ShowDialog(Type.Dialog) as ConstructionUI;
		dialog.Building = this;
		dialog.Lot = ui.Town.Buildings.IndexOf(this);
		dialog.OnGuiCallback = () =>
			{
				if(DefaultBuildingUI(ui))
				{
					m_activeDialog = null;
					return true;
				}
				return false;
			};
		dialog.OnConstruct = (BuildingType bt) =>
			{
				int index = ui.Town.Buildings.IndexOf(this);
				Building b = m_town.ConstructBuilding(bt, index);
				ui.InstantiateBuilding(b, ui.LotLocation[index]);
			};
		m_activeDialog = dialog;
		return true;
	}
}
