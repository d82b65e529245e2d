/// <summary>
/// The village's menu queue: menus that ask to open when the player enters the village wait here,
/// and open one a frame, by priority, while no other menu is open.
/// </summary>
public partial class VillageManager
{
	public static VillageMenuQueue MenuQueue = new VillageMenuQueue();

	partial void UpdateMenuQueue()
	{
		MenuQueue.Update();
	}

	partial void MenuOpened(GameMenu menu)
	{
		MenuQueue.MenuOpened(menu);
	}
}
