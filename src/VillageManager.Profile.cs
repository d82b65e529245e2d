using I2.Loc;
using UnityEngine;
using ServerObjects;

/// <summary>
/// The player profiles: any player's (from the guild chat, the guild members, the leaderboards) or
/// the player's own (the village home's player panel, m_villageMain), built from the server's answer
/// (ServerObjects.PlayerProfile) into menu_PlayerProfile. A profile opened over another (from its
/// guild's members) is a menu of its own, under the next free type below PLAYER_PROFILE_MENU.
/// Renaming from the profile may lead to the shop's currencies.
/// </summary>
public partial class VillageManager
{
	private static readonly string PLAYER_PROFILE_PREFAB = "menu_PlayerProfile";

	/// <summary>
	/// The profile is none of the game's menu types; it opens from its prefab under a type of its own.
	/// Not MenuType.None: the profile's sub-menus close as menus of that type.
	/// </summary>
	private const MenuType PLAYER_PROFILE_MENU = (MenuType)(-1);

	[Header("Player")]
	public VillageMain m_villageMain;

	/// <summary>
	/// Asks the server for the player's profile and shows it; a player the server does not know
	/// gets a popup instead.
	/// </summary>
	public void OpenPlayerProfile(int userID)
	{
		ServerManager.Instance.SendMSG_getPlayerProfile(userID, (ServerObj_Response response) =>
		{
			if (!response.success || !response.found)
			{
				PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser, ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser);
				return;
			}
			PlayerProfile profile = new PlayerProfile(response, userID);
			MenuType type = PLAYER_PROFILE_MENU;
			while (IsMenuOpen(type))
			{
				type--;
			}
			OpenMenu<menu_PlayerProfile>(type, menu => menu.Setup(profile), prefabName: PLAYER_PROFILE_PREFAB);
		});
	}

	/// <summary>
	/// The shop on its currencies page (crowns are sold for real money, coins for crowns).
	/// </summary>
	public void ButtonShopCurrencies(LocalUser.UserResoureType type)
	{
		OpenMenu<menu_Shop>(MenuType.Menu_Shop, menu => menu.Setup(menu_Shop.StoreCategory.currencies, false));
	}
}
