/// <summary>
/// The village's side quests button (ButtonQuests): the menu it opens sets itself up, as the daily
/// goals' Go button has it do.
/// </summary>
public partial class VillageManager
{
	partial void SetUpSideQuestsMenu(GameMenu menu)
	{
		menu_SideQuests sideQuests = menu as menu_SideQuests;
		if (sideQuests != null)
		{
			sideQuests.Setup();
		}
	}
}
