/// <summary>
/// The village's guild button: the player's guild (menu_Guild), or, for a player in no guild, the
/// guild hub, to create one or find one to join.
/// </summary>
public partial class VillageManager
{
	partial void OpenGuildMenu()
	{
		if (BlitzHelper.currentUser.guildId > 0)
		{
			OpenMenu<menu_Guild>(MenuType.Menu_Guild, menu => menu.Setup());
		}
		else
		{
			OpenMenu<menu_GuildHub>(MenuType.Menu_GuildHub, menu => menu.Setup(menu_GuildHub.GuildHubType.Create));
		}
	}
}
