/// <summary>
/// The village's draft dungeon button (ButtonDraftDungeon): the menu it opens sets itself up, as the
/// daily goals' Go button has it do.
/// </summary>
public partial class VillageManager
{
	partial void SetUpDraftDungeonMenu(GameMenu menu)
	{
		menu_DraftDungeon draftDungeon = menu as menu_DraftDungeon;
		if (draftDungeon != null)
		{
			draftDungeon.Setup();
		}
	}
}
