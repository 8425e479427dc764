public class TabbedBuildingUI : BuildingDialogUI
{
}
