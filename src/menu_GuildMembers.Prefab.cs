/// <summary>
/// What menu_GuildMembers' prefab holds that the game's code does not make, made when the menu is
/// made: the member popup prefab is a template rather than a live child, and the village's menu
/// canvas has the UI camera the popup places itself through (menu_Guild.GiveCanvasACamera).
/// </summary>
public partial class menu_GuildMembers
{
	public override void Initialize()
	{
		base.Initialize();
		guildMemberModifyPrefab.gameObject.SetActive(false);
		menu_Guild.GiveCanvasACamera(transform);
	}
}
