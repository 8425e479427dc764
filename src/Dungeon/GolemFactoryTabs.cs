/// <summary>
/// Golem factory tabs; Count has the value two, the number of tabs.
/// </summary>
public enum GolemFactoryTabs
{
	Stats,
	Skills,
	Count
}
