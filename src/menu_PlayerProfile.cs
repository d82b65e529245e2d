/*
 * Shows a player's profile: avatar, name, guild, online state, favourite heroes, league and
 * lifetime awards, with buttons that open sub-menus for details. Awake hides the sub-menus and
 * wires the buttons. Setup stores the profile, works out whether the player is in a guild and
 * whether they are the local user, and then fills each section in turn; the section methods rely
 * on those flags being set first. Each sub-menu is opened and then given the same profile. Viewing
 * a guild hides this menu until the guild menu's close callback shows it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using DB;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class menu_PlayerProfile : GameMenu, IGameMenu {
	[SerializeField]
	private subMenu_EditName m_EditNameMenu;
	[SerializeField]
	private subMenu_EditAvatar m_EditAvatarMenu;
	[SerializeField]
	private subMenu_PlayerProfileHeroCollection m_HeroCollectionMenu;
	[SerializeField]
	private submenu_PlayerProfileLifetimeAwards m_LifetimeAwardsMenu;

	[Header("Player Info")]
	[SerializeField]
	private Transform m_PlayerAvatarParent;
	[SerializeField]
	private Text m_PlayerLevelText;
	[SerializeField]
	private Text m_PlayerNameText;
	[SerializeField]
	private SpriteSwapper m_PlayerGuildIconImage;
	[SerializeField]
	private GameObject m_NoGuildImage;
	[SerializeField]
	private Text m_PlayerGuildNameText;
	[SerializeField]
	private GameObject m_OnlineText;
	[SerializeField]
	private GameObject m_OfflineText;
	[SerializeField]
	private Button m_EditNameButton;
	[SerializeField]
	private Button m_ViewGuildButton;

	[Header("Favorite Heroes")]
	[SerializeField]
	private listItem_FavoriteHero[] m_FavoriteHeroes;
	[SerializeField]
	private Text m_HeroesCollectedText;
	[SerializeField]
	private Button m_SeeAllHeroesButton;

	[Header("League")]
	[SerializeField]
	private Button m_LeagueTooltipButton;
	[SerializeField]
	private Text m_LeagueText;
	[SerializeField]
	private SpriteSwapper m_LeagueImage;
	[SerializeField]
	private Text m_HighestTrophyCountText;
	[SerializeField]
	private Text m_CurrentTrophyCountText;

	[Header("Lifetime Awards")]
	[SerializeField]
	private GameObject m_LifetimeAwardPrefab;
	[SerializeField]
	private RectTransform m_LifetimeAwardsParent;
	[SerializeField]
	private GameObject m_NoLifetimeAwardsContainer;
	[SerializeField]
	private Button m_LifetimeAwardsButton;
	/// <summary>
	/// Limits how many award items are created; for example, a player with 25 awards shows 10.
	/// </summary>
	[SerializeField]
	private int m_MaxLifetimeAwardsToDisplay = 10;

	[Header("Options")]
	[SerializeField]
	private menu_Options02 m_OptionsMenu;
	[SerializeField]
	private GameObject m_TabSelection; //The object that encloses all the elements that show up on Loot and Profile part of this menu

	/// <summary>
	/// Set by Setup. Every button handler reads it, so the buttons assume Setup has already run.
	/// </summary>
	private PlayerProfile m_Profile;
	private PlayerAvatar m_PlayerAvatar;
	private bool m_IsInGuild;
	private bool m_IsLocalUser;
	/// <summary>
	/// Blocks repeated guild-info requests while one is pending or the guild menu is open.
	/// </summary>
	private bool m_GuildMenuIsOpen;
	/// <summary>
	/// Counts all of the player's awards, not only those displayed; the awards button uses it to
	/// choose between the sub-menu and a tooltip.
	/// </summary>
	private int m_LifetimeAwardCount;


	/// <summary>
	/// Listeners are added here and not in Setup, so calling Setup again does not add duplicate
	/// handlers.
	/// </summary>
	private void Awake() {
		m_EditNameMenu.gameObject.SetActive( false );
		m_EditAvatarMenu.gameObject.SetActive( false );
		m_HeroCollectionMenu.gameObject.SetActive( false );
		m_LifetimeAwardsMenu.gameObject.SetActive( false );

		m_EditNameButton.onClick.AddListener( OnEditNameButtonClicked );
		m_ViewGuildButton.onClick.AddListener( OnViewGuildButtonClicked );
		m_SeeAllHeroesButton.onClick.AddListener( OnSeeAllHeroesButtonClicked );
		m_LeagueTooltipButton.onClick.AddListener( OnLeagueTooltipButtonClicked );
		m_LifetimeAwardsButton.onClick.AddListener( OnLifetimeAwardsButtonClicked );
	}

	public void Setup( PlayerProfile profile ) {
		m_Profile = profile;
		// A null or empty guild name means the player has no guild.
		m_IsInGuild = !string.IsNullOrEmpty( m_Profile.GetGuildName() );
		// Matching ids mean this is the local user's profile, which controls the edit-name button,
		// the avatar mode and the options tab.
		m_IsLocalUser = ( BlitzHelper.currentUser.ID == m_Profile.GetPlayerID() );
		m_GuildMenuIsOpen = false;

		// The flags above must be set before these calls, because the sections read them.
		SetupBasicInfo();
		SetupFavoriteHeroes();
		SetupLeague();
		SetupLifetimeAwards();
		SetupOptions( m_IsLocalUser );
	}

	public void UpdateUserName() {
		this.m_PlayerNameText.text = m_Profile.GetUserName();
	}

	private void SetupBasicInfo() {
		// A new avatar is instantiated under the parent on every Setup call, in place of the
		// earlier one.
		if( m_PlayerAvatar != null ) {
			Destroy( m_PlayerAvatar.gameObject );
		}
		m_PlayerAvatar = PlayerAvatar.Instantiate( m_PlayerAvatarParent );
		SetupAvatar();
		UpdateUserName();

		m_ViewGuildButton.gameObject.SetActive( m_IsInGuild );
		m_EditNameButton.gameObject.SetActive( m_IsLocalUser );

		if( m_IsInGuild ) {
			m_PlayerGuildNameText.text = m_Profile.GetGuildName();

			m_PlayerGuildIconImage.gameObject.SetActive( true );
			m_NoGuildImage.SetActive( false );
			m_PlayerGuildIconImage.SetSprite( VillageManager.Instance.GetGuildFlag( m_Profile.GetGuildFlag() ) );
		}else{
			m_PlayerGuildNameText.text = LocUtil.Localize( "TXT_SCRIPTS_Generic_NoGuild" );
			m_PlayerGuildIconImage.gameObject.SetActive( false );
			m_NoGuildImage.SetActive( true );
        }

		// The online and offline labels are always shown one at a time.
		m_OnlineText.SetActive( m_Profile.IsOnline() );
		m_OfflineText.SetActive( !m_Profile.IsOnline() );
	}

	private void SetupAvatar() {
		int localUserId = BlitzHelper.currentUser.ID;
		int userId = m_Profile.GetPlayerID();

		// The local user's avatar gets the edit callback. A remote avatar is built from the
		// profile's avatar class, level and strongest hero.
		if( userId == localUserId ) {
			m_PlayerAvatar.SetupForLocalUser( true, OnEditAvatarButtonClicked );
		}else{
			int avatarId = m_Profile.GetAvatarClassID();
			int favoriteHeroId = m_Profile.GetStrongestHeroClassID();
			int level = m_Profile.GetUserLevel();
			m_PlayerAvatar.SetupForRemoteUser( avatarId, level, favoriteHeroId );
		}
	}

	private void SetupFavoriteHeroes() {
		// Fills the slots in order and hides any slot beyond the number of favourites; with 3
		// slots and 2 favourites, slot index 2 is hidden.
		List<Character> favorites = new List<Character>( m_Profile.GetFavoriteHeroes() );

		for( int i = 0; i < m_FavoriteHeroes.Length; i++ ) {
			if( i < favorites.Count ) {
				m_FavoriteHeroes[i].Setup( favorites[i] );
			}else{
				m_FavoriteHeroes[i].gameObject.SetActive( false ); //We need this if we recycle this menu
			}
		}

		int collected = m_Profile.GetTotalHeroesCount();
		// The total counts only visible characters, so the text reads as collected out of visible
		// heroes.
		int total = GSStaticData<GSCharacter>.data.Count( match => match.Value.visible );
		m_HeroesCollectedText.text = LocUtil.Localize( "TXT_UI_PlayerProfile_HeroesCollected", collected, total );
	}

	private void SetupLeague() {
		int highestTrophies = m_Profile.GetHighestTrophies();
		int currentTrophies = m_Profile.GetCurrentTrophies();
		int pvpTier = m_Profile.GetCurrentPvpTier();

		m_HighestTrophyCountText.text = GameUtil.FormatNumber( highestTrophies );
		m_CurrentTrophyCountText.text = GameUtil.FormatNumber( currentTrophies );

		// A tier of zero or less is treated as having no league.
		if( pvpTier > 0 ) {
			PvpDB.pvpTier tier = PvpDB.GetPVPTier( pvpTier );

			m_LeagueImage.SetSprite( tier.badge );

			string localized = I2.Loc.ScriptLocalization.TXT_SCRIPTS_League_TierLeague;
			// The tier name is placed into the localized pattern, and then the whole string is
			// uppercased.
			m_LeagueText.text = string.Format( localized, tier.localizedName ).ToUpper();
		}else{
			m_LeagueText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_League_NoLeague;
			m_LeagueImage.SetSprite( "No_PVP_League" );
		}
	}

	private void SetupLifetimeAwards() {
		List<LifetimeAward> awards = m_Profile.GetSortedLifetimeAwards();
		m_LifetimeAwardCount = awards.Count;

		// The awards list and the empty-state container are shown one at a time. The button is
		// greyed when there are no awards but stays clickable, and then shows a tooltip.
		m_LifetimeAwardsParent.gameObject.SetActive( m_LifetimeAwardCount > 0 );
		m_NoLifetimeAwardsContainer.SetActive( m_LifetimeAwardCount == 0 );
		UIDesaturater.SetDesaturated( m_LifetimeAwardsButton.gameObject, ( m_LifetimeAwardCount == 0 ) );

		foreach( Transform child in m_LifetimeAwardsParent ) {
			Destroy( child.gameObject );
		}
		// With 25 awards and a cap of 10, ten items are created; with 3 awards, three are created.
		int created = Mathf.Min( m_MaxLifetimeAwardsToDisplay, m_LifetimeAwardCount );
		for( int i = 0; i < created; i++ ) {
			// Award items from earlier calls are cleared above before new ones are added.
			GameObject awardGO = (GameObject)Instantiate( m_LifetimeAwardPrefab );
			// Passing false to SetParent keeps the prefab's local layout values instead of its
			// world position.
			awardGO.transform.SetParent( m_LifetimeAwardsParent, false );

			listItem_LifetimeAward awardItem = awardGO.GetComponent<listItem_LifetimeAward>();
			awardItem.Setup( awards[i] );
		}
	}

	private string GetLocationAreaText() {
		int zone = m_Profile.GetFarthestBattleZone();
		Dictionary<int, DB.BattleDB.BattleZone> zones = DB.BattleDB.GetAllBattleZones();

		if( zones.ContainsKey( zone ) ) {
			return zones[zone].localizedName;			
		}

		return string.Empty;
	}

	private void OnEditAvatarButtonClicked() {
		// The sub-menu is opened before Setup runs on it; the other sub-menu handlers use the same
		// order.
		m_EditAvatarMenu.OpenMenu();
		m_EditAvatarMenu.Setup( m_Profile );
	}

	private void OnEditNameButtonClicked() {
		m_EditNameMenu.OpenMenu();
		m_EditNameMenu.Setup( m_Profile );
	}

	private void OnViewGuildButtonClicked() {
		// The flag is set before the request, so repeated taps send only one request. It is
		// cleared on failure or when the guild menu closes.
		if( !m_GuildMenuIsOpen ) {
			m_GuildMenuIsOpen = true;

			ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo( m_Profile.GetGuildID(), true, ( ServerObjects.ServerObj_Response result ) => {
				if( result.success ) {
					Guild guildtoLoad = new Guild();
					guildtoLoad.PopulateFromGuildInfo( result.guildInfo );

					VillageManager.Instance.OpenMenu<menu_GuildMembers>( VillageManager.MenuType.Menu_GuildMembers, delegate( menu_GuildMembers menu ) {
						menu.Setup( guildtoLoad, OnGuildMenuClosed );
						// This menu is hidden once the guild menu is set up, and OnGuildMenuClosed
						// shows it again.
						gameObject.SetActive( false );
					});
				}else{
					m_GuildMenuIsOpen = false;
				}
			});
		}
	}

	private void OnSeeAllHeroesButtonClicked() {
		m_HeroCollectionMenu.OpenMenu();
		m_HeroCollectionMenu.Setup( m_Profile );
	}

	private void OnLeagueTooltipButtonClicked() {
		int currentTier = m_Profile.GetCurrentPvpTier();
		if( currentTier > 0 ) {
			// The "00" format pads the tier number, so tier 3 gives the tooltip key "League03".
			string key = "League" + currentTier.ToString( "00" );
			GSTooltip tooltip = GSStaticData<GSTooltip>.ByID( key );
			Tooltip.Get().OpenTooltip( tooltip );
		}else{
			Tooltip.Get().OpenTooltip( "NoLeague" );
		}
	}

	private void OnLifetimeAwardsButtonClicked() {
		if( m_LifetimeAwardCount > 0 ) {
			m_LifetimeAwardsMenu.OpenMenu();
			m_LifetimeAwardsMenu.Setup( m_Profile );
		}else{
			Tooltip.Get().OpenTooltip( "NoLifetimeAwards" );
		}
	}

	private void OnGuildMenuClosed() {
		// Unity's overloaded comparison makes this false once the object is destroyed, so a late
		// close callback does not touch a destroyed menu.
		if( this != null ) {
			m_GuildMenuIsOpen = false;
			this.gameObject.SetActive( true );
			ZoopAnimation.StartZoop( this.gameObject, true );
		}
	}

	public void ChangeTopConfig() {
		if( VillageManager.Instance != null ) {
			// Hides every element of the top bar while the profile is open.
			VillageManager.Instance.SetTopVisible( false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted );
		}
	}

	private void SetupOptions( bool isLocalUser ) {
		// The tab selection is shown only on the local user's own profile, and the options panel
		// starts toggled off.
		m_TabSelection.SetActive(isLocalUser);
		if( isLocalUser ) {
			m_OptionsMenu.ToggleOptions( false ); 
		}
	}
}
