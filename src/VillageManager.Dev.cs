/// <summary>
/// The developer menus (the debug log, the lifetime awards, purchasing) from the village's dev
/// buttons. No menu type names them, so each opens from its prefab in the menu-type-less slot
/// (Menu_None): one dev menu at a time, closed by its CloseMenu like any other.
/// </summary>
public partial class VillageManager
{
	public void ButtonDevDebugLogs()
	{
		OpenDevMenu("menu_DevDebugLogs");
	}

	public void ButtonDevLifetimeAwards()
	{
		OpenDevMenu("menu_DevLifetimeAwards");
	}

	public void ButtonDevPurchasing()
	{
		OpenDevMenu("menu_DevPurchasing");
	}

	private void OpenDevMenu(string prefabName)
	{
		CloseMenu(MenuType.Menu_None);
		OpenMenu<GameMenu>(MenuType.Menu_None, null, null, null, false, true, prefabName);
	}
}
