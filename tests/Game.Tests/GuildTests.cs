// The guild's jobs, each run from the village with the host's lines (Commands, as the README shows
// them) against the game server stand-in and its computer-run guilds (stubs/GameServer/guilds.json);
// then the refusals the guild's screens handle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class GuildTests : GameTest
{
	private readonly List<string> m_Exceptions = new List<string>();

	// A new player's start (the dev start screen, without the intro) into the village, as the game
	// makes it: the start path creates the bundles, the language and the databases the guild's
	// screens and the quests it counts for read; the menus the first visit queues are closed
	// (VillageStart).
	public GuildTests()
	{
		VillageStart.Enter();
		Assert.True(LoginManager.loggedIn);
		Application.logMessageReceived += OnLog;
	}

	public override void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		if (ServerManager.Instance != null)
		{
			StartSceneManager.RestartGame();
		}
		SocialManager.Instance.userCheckinDone = false;
		base.Dispose();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
		LoginManager.Reset();
		Settings.serverAddress = string.Empty;
	}

	private void OnLog(string message, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
		{
			m_Exceptions.Add(message + "\n" + stackTrace);
		}
	}

	private static LocalUser Me
	{
		get { return BlitzHelper.currentUser; }
	}

	// Runs the host's lines, a few frames after each; the host's complaints (no such object, an
	// exception in the call) fail the test.
	private static void Run(params string[] lines)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		try
		{
			Console.SetOut(output);
			foreach (string line in lines)
			{
				Commands.Run(line);
				PlayerLoop.RunFrames(2);
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		console.Write(output.ToString());
		Assert.DoesNotContain("host: ", output.ToString());
	}

	private static void Until(Func<bool> condition, string what)
	{
		Assert.True(PlayerLoop.RunUntil(condition, 300), what);
	}

	private static T Open<T>() where T : GameMenu
	{
		T menu = null;
		Until(() => (menu = VillageManager.TryGetMenu<T>()) != null && menu.gameObject.activeInHierarchy, typeof(T).Name + " is not open");
		return menu;
	}

	// The Text objects under a transform that show this text.
	private static bool Shows(Transform parent, string text)
	{
		return parent.GetComponentsInChildren<Text>(true).Any(t => t.gameObject.activeInHierarchy && t.text == text);
	}

	private void NoExceptions()
	{
		Assert.True(m_Exceptions.Count == 0, string.Join("\n", m_Exceptions));
	}

	// The player in no guild founds an open one (or one by request) from the village's guild button;
	// the guild opens once its info, members and feed are in.
	private static menu_Guild CreateGuild(string name, bool byRequest = false)
	{
		Run("call VillageManager.ButtonGuilds");
		Open<menu_GuildHub>();
		if (byRequest)
		{
			Run("click m_PrivateToggle");
		}
		Run("type m_NameInput " + name, "click m_CreateButton");
		Until(() => Me.guildId > 0, "no guild made");
		menu_Guild menu = Open<menu_Guild>();
		Until(() => Me.guild.Members != null && GuildManager.Instance.ChatStackSince(-1).Count > 0, "the guild's feed did not come");
		PlayerLoop.RunFrames(10);
		return menu;
	}

	[Fact]
	public void APlayerWithoutAGuildCreatesOne()
	{
		Assert.Equal(0, Me.guildId);
		menu_Guild menu = CreateGuild("Wyld Ones");

		Assert.Equal("Wyld Ones", Me.guild.guildInfo.name);
		Assert.Equal(GuildRank.GuildLeader, Me.guild.GetGuildMemberByID(Me.ID).MemberRank);
		// The computer-run players in no guild joined the new open guild.
		Assert.Equal(new[] { "Pell", "Wren" }, Me.guild.Members.Where(m => m.PlayerID != Me.ID).Select(m => m.Username).OrderBy(n => n));
		Assert.Equal("Wyld Ones", menu.guildName.text);
		Assert.False(VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildHub));
		Assert.True(Shows(menu.activityLogTransform, "joined the guild."));
		NoExceptions();
	}

	[Fact]
	public void APlayerFindsAnOpenGuildAndJoinsIt()
	{
		Run("call VillageManager.ButtonGuilds", "click m_SearchTab");
		Until(() => GameObject.Find("Gaea's Guard") != null, "the guild is not listed");
		Run("click Gaea's Guard");
		menu_GuildMembers page = Open<menu_GuildMembers>();
		Until(() => page.joinButton.activeSelf, "no join button");

		Run("call menu_GuildMembers.OnJoinClicked");
		Until(() => Me.guildId > 0, "not joined");
		Open<menu_Guild>();
		Until(() => Me.guild.Members != null && Me.guild.GetGuildMemberByID(Me.ID) != null, "not among the members");

		Assert.Equal("Gaea's Guard", Me.guild.guildInfo.name);
		Assert.Equal(GuildRank.Goblin, Me.guild.GetGuildMemberByID(Me.ID).MemberRank);
		Assert.Equal(4, Me.guild.Members.Count);
		NoExceptions();
	}

	[Fact]
	public void ALeaderAcceptsAJoinRequestByItsRowsTap()
	{
		// The computer-run players in no guild ask to join a guild by request: each a row of its feed.
		CreateGuild("Askers", true);
		Assert.Single(Me.guild.Members);

		Run("click GuildJoinRequestObject(Clone)/m_ButtonAccept");
		Until(() => Me.guild.Members.Count == 2, "the request was not accepted");
		Assert.Contains(Me.guild.Members, m => m.Username == "Pell");
		Assert.Single(GuildManager.Instance.m_JoinRequests);
		NoExceptions();
	}

	[Fact]
	public void AMemberSendsAndReadsChat()
	{
		menu_Guild menu = CreateGuild("Chatters");

		Run("call menu_Guild.SendChatMessage Hello");
		Until(() => Shows(menu.activityLogTransform, "Hello"), "the message is not in the chat");

		GuildManager.ChatEntry line = GuildManager.Instance.ChatStackSince(-1).Last();
		Assert.Equal(ChatType.messageOwn, line.m_ChatType);
		Assert.Equal("Hello", GuildManager.Instance.m_Messages[line.m_id].msg);
		Assert.Equal(Me.ID, line.m_UserId);
		NoExceptions();
	}

	[Fact]
	public void APhaseLineShownLastLeavesTheFeedAsItIs()
	{
		// An event's phase line (GSRaidEvent's rage line) has a hashed id, negative too; the newest line
		// shown, the chat's next polls add nothing.
		menu_Guild menu = CreateGuild("Ragers");
		GuildManager.Instance.AddPhaseLog(new GuildActivityLog { id = -35679400, ts = DBTimeHelper.GetCurrentDBTimestamp() + 60,
			activityType = (int)GSChatMessages.MessageType.RaidEventBoostLost, vals = new[] { "1.5", "1h 59m" } });
		GuildManager.Instance.RebuildChatStack();
		PlayerLoop.RunFrames((int)(Me.guildChatUpdateTime * 30) * 2 + 30);

		Assert.Equal(GuildManager.Instance.ChatStackSince(-1).Count, menu.activityLogTransform.childCount);
		NoExceptions();
	}

	[Fact]
	public void AnOfficerPromotesOneMemberAndKicksAnother()
	{
		CreateGuild("Rankers");
		Run("call menu_Guild.MembersClick");
		menu_GuildMembers page = Open<menu_GuildMembers>();
		Until(() => GameObject.Find("Pell") != null, "no member rows");

		// Pell made an officer: rank 3 from the top of the rank list.
		Run("click Pell", "call GuildMemberModify.OnPromoteFirstClick", "call GuildRankSelector.OnSelectRank 3");
		Until(() => Me.guild.GetGuildMemberByID(Pell()).MemberRank == GuildRank.Officer, "Pell was not promoted");

		// Wren removed, after the confirmation.
		int wren = Wren();
		Run("click Wren", "click kickButton", "click m_NoButton");
		Until(() => Me.guild.GetGuildMemberByID(wren) == null, "Wren was not removed");
		Assert.Null(GameObject.Find("Wren"));

		// The server's guild agrees.
		Run("call menu_GuildMembers.RefreshGuildData");
		Until(() => Me.guild.guildInfo.numMembers == 2, "the server still counts Wren");
		Assert.Contains(Me.guild.guildInfo.guildMembers, m => m.username == "Pell" && m.rank == (int)GuildRank.Officer);
		NoExceptions();
	}

	[Fact]
	public void AnOfficerDemotedByALowerRanksRowTakesThatRank()
	{
		CreateGuild("Rankers");
		Run("click m_MembersButton");
		Open<menu_GuildMembers>();
		Until(() => GameObject.Find("Pell") != null, "no member rows");
		Run("click Pell", "click promoteButton", "click Rank_3");
		Until(() => Me.guild.GetGuildMemberByID(Pell()).MemberRank == GuildRank.Officer, "Pell was not promoted");

		// The ranks above his are greyed out; the fifth row from the top is the Reaper.
		Run("click demoteButton");
		Assert.False(GameObject.Find("Rank_2").GetComponent<Button>().interactable);
		Run("click Rank_5");
		Until(() => Me.guild.GetGuildMemberByID(Pell()).MemberRank == GuildRank.Reaper, "Pell is not a Reaper");
		NoExceptions();
	}

	[Fact]
	public void ALeaderPromotesAMemberFromHisLineInTheFeed()
	{
		menu_Guild menu = CreateGuild("Rankers");
		int pell = Pell();
		GuildChatObject line = menu.activityLogTransform.GetComponentsInChildren<GuildChatObject>().First(o => o.UserID == pell);

		// His line's popup: the promotion opens its rank selector, whose third row makes him an officer.
		line.GetComponent<Button>().onClick.Invoke();
		Run("click promoteButton", "click Rank_3");
		Until(() => Me.guild.GetGuildMemberByID(pell).MemberRank == GuildRank.Officer, "Pell was not promoted");
		NoExceptions();
	}

	private static int Pell()
	{
		return Me.guild.Members.First(m => m.Username == "Pell").PlayerID;
	}

	private static int Wren()
	{
		return Me.guild.guildInfo.guildMembers.First(m => m.username == "Wren").userID;
	}

	[Fact]
	public void AMemberDonatesHeroTokensToTheTitan()
	{
		menu_Guild menu = CreateGuild("Donors");
		int tokens = Me.items[110086];
		long coins = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);

		Run("call menu_Guild.DonateTokenClick");
		Until(() => menu.donateTokenGO.gameObject.activeInHierarchy, "the donations did not open");
		Run("call DonationsPopup.MoveDonator 86", "call DonationsPopup.DonateHeld", "frames 15", "call DonationsPopup.DonateReleased", "call DonationsPopup.CloseDonate");
		Until(() => Me.items[110086] < tokens, "no tokens given");

		int given = tokens - Me.items[110086];
		// Tim's rarity (2) gives 20 points and 100 coins a token (GSGuildDonation).
		Until(() => menu.cachedDonationPoints == 20 * given, "the titan did not take the points");
		Assert.Equal(coins + 100 * given, CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE));
		// Each 100 points of a level-1 titan is a chest.
		Assert.Equal(20 * given / 100, GuildManager.Instance.ChestCount);
		NoExceptions();
	}

	[Fact]
	public void AChestGivesTheGuildAGiftThatIsRedeemed()
	{
		menu_Guild menu = CreateGuild("Gifters");
		Run("call menu_Guild.DonateTokenClick", "call DonationsPopup.MoveDonator 86");
		for (int i = 0; i < 5; i++)
		{
			Run("call DonationsPopup.Donate");
		}
		Run("call DonationsPopup.CloseDonate");
		Until(() => GuildManager.Instance.NextChest != null, "no chest");

		// The chest's guild gift item gives every member a gift.
		Run("call menu_Guild.TitanChestCollectButton");
		Until(() => Me.GuildGiftsCount() == 1, "no gift");
		Run("call menu_Guild.OpenGuildItemMenu");
		menu_GuildGifts gifts = Open<menu_GuildGifts>();
		Until(() => gifts.GetComponentsInChildren<listItem_GuildGifts>().Length == 1, "the gift is not shown");
		long coins = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);

		// The small gift's reward is the starter pack: 5 x 100 coins, 3 exp items and a key.
		Run("call listItem_GuildGifts.ClaimGift");
		Until(() => Me.GuildGiftsCount() == 0, "the gift was not redeemed");
		Assert.Equal(coins + 500, CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE));
		Assert.Empty(gifts.GetComponentsInChildren<listItem_GuildGifts>());
		NoExceptions();
	}

	[Fact]
	public void ADonationPastTwoChestStepsBringsBothChests()
	{
		CreateGuild("Gifters");
		// Ten of the rarity-2 hero's tokens in one batch: 200 points, two steps of 100.
		Run("call menu_Guild.DonateTokenClick", "call DonationsPopup.MoveDonator 86");
		for (int i = 0; i < 10; i++)
		{
			Run("call DonationsPopup.Donate");
		}
		Run("call DonationsPopup.CloseDonate");
		Until(() => GuildManager.Instance.ChestCount > 0, "no chest");
		Assert.Equal(2, GuildManager.Instance.ChestCount);
		Assert.Equal(100, GuildManager.Instance.NextChest.titanExp);
		NoExceptions();
	}

	[Fact]
	public void AnOfficerUnlocksATitan()
	{
		CreateGuild("Titans");
		Run("call menu_Guild.MembersClick");
		Open<menu_GuildMembers>();
		Until(() => GameObject.Find("Pell") != null, "no member rows");
		Run("call menu_GuildMembers.EditClicked");
		menu_GuildHub hub = Open<menu_GuildHub>();
		long coins = CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE);

		// The second titan costs 1000 coins (GSGuildTitan).
		Run("click m_NextTitan");
		Assert.Equal(296, hub.m_TitanCard.titanId);
		Assert.True(hub.m_TitanCard.unlockButton.activeSelf);
		Run("call GodListItem.UnlockTitan");
		Until(() => Me.guild.guildInfo.titanList.ContainsKey(296), "the titan is not unlocked");
		Assert.Equal(coins - 1000, CurrencyManager.getCurrency(CurrencyManager.SOFT_CURRENCY_TYPE));
		Assert.False(hub.m_TitanCard.unlockButton.activeSelf);

		// The unlocked titan's switch button makes it the guild's titan.
		Run("click switchButton");
		Until(() => Me.guild.guildInfo.guildTitanID == 296, "the guild's titan is not switched");
		Assert.True(hub.m_TitanCard.selectedButton.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void TheGuildsTitanGivesItsBonusToTheHeroesInAStoryBattle()
	{
		CreateGuild("Wyld Ones");
		Assert.Equal(295, Me.guild.guildInfo.guildTitanID);
		Assert.Equal(1, Me.guild.guildInfo.currentTitanLvl);
		VillageManager.Instance.CloseAllMenus();
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		PlayerLoop.RunFrames(5);

		BattleFlowTests.Fight(BattleFlowTests.PickMission(101));
		Assert.All(BattleManager.Instance().GetHeroTeam(), hero => Assert.Equal("titan_1_1", hero.titanPassiveBonusSkill.id));
		NoExceptions();
	}

	[Fact]
	public void AMemberLeavesTheGuild()
	{
		CreateGuild("Leavers");
		Run("call menu_Guild.MembersClick");
		Open<menu_GuildMembers>();
		Run("call menu_GuildMembers.OnLeaveClicked", "click m_YesButton");
		Until(() => Me.guildId == 0 && Me.guild == null, "still in the guild");
		Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild), "the guild is still open");

		// The guild button leads to the hub again; the leader's place went to a member.
		Run("call VillageManager.ButtonGuilds");
		Open<menu_GuildHub>();
		NoExceptions();
	}

	[Fact]
	public void AReturningPlayerIsStillInHisGuildAfterTheServerStartsAgain()
	{
		CreateGuild("Keepers");
		int id = Me.ID;

		// The app and the server stand-in start again on the same device folder (GAME_DATA_DIR).
		VillageStart.Leave();
		VillageStart.Enter(false);
		Assert.Equal(id, Me.ID);
		Run("call VillageManager.ButtonGuilds");
		Open<menu_Guild>();
		Until(() => Me.guild.Members != null, "no members");
		Assert.Equal("Keepers", Me.guild.guildInfo.name);
		Assert.Equal(new[] { "Pell", "Wren" }, Me.guild.Members.Where(m => m.PlayerID != id).Select(m => m.Username).OrderBy(n => n));
		NoExceptions();
	}

	[Fact]
	public void ALeaderLogsOutFromHisOwnProfileOverTheGuild()
	{
		CreateGuild("Loggers");
		Run("click m_MembersButton");
		Open<menu_GuildMembers>();
		Run("click " + Me.GetUsername(), "click profileButton");
		Open<menu_PlayerProfile>();
		Run("click m_OptionsTabButton", "click m_LogoutButton");

		// The guild menu, still open under the profile, is gone before its next frame reads the user.
		Until(() => SceneManager.GetActiveScene().name == "real_start_scene", "not back at the dev start screen");
		NoExceptions();
	}

	// ---- the refusals ----

	[Fact]
	public void AGuildNameWithABadWordIsRefused()
	{
		Run("call VillageManager.ButtonGuilds");
		Open<menu_GuildHub>();
		Run("type m_NameInput Shitkicker", "click m_CreateButton");
		GenericPopup popup = UnityEngine.Object.FindObjectOfType<GenericPopup>();
		Assert.NotNull(popup);
		Assert.Equal("Name not allowed", popup.m_TitleText.text);
		PlayerLoop.RunFrames(30);
		Assert.Equal(0, Me.guildId);
		NoExceptions();
	}

	[Fact]
	public void TheServerSaysAPlayerIsInNoGuildAndTheHubOpensToCreateOne()
	{
		// The player thinks he is in a guild that he has left (from another device): errorCode 6.
		Me.guildId = 1;
		Me.guild = new Guild();
		Run("call VillageManager.ButtonGuilds");
		menu_GuildHub hub = Open<menu_GuildHub>();
		Until(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild), "the guild stayed open");
		Assert.Null(Me.guild);
		Assert.Equal(0, Me.guildId);
		Assert.True(hub.m_CreatePanel.activeSelf);
		NoExceptions();
	}

	[Fact]
	public void AGoblinMayNotKickAndTheServerRefusesHim()
	{
		Run("call VillageManager.ButtonGuilds", "click m_SearchTab");
		Until(() => GameObject.Find("Gaea's Guard") != null, "the guild is not listed");
		Run("click Gaea's Guard");
		Open<menu_GuildMembers>();
		Run("call menu_GuildMembers.OnJoinClicked");
		Until(() => Me.guildId > 0, "not joined");
		Run("call menu_Guild.MembersClick");
		Open<menu_GuildMembers>();
		Until(() => GameObject.Find("Tov") != null, "no member rows");

		// The screen offers a goblin no kick, and refuses it when asked.
		Run("click Tov");
		GuildMemberModify modify = UnityEngine.Object.FindObjectsOfType<GuildMemberModify>().First(m => m.gameObject.activeInHierarchy && m.kickButton != null && m.name != "guildMemberModifyPrefab");
		Assert.False(modify.kickButton.activeSelf);
		Run("call menu_GuildMembers.OnKick");
		GenericPopup popup = UnityEngine.Object.FindObjectOfType<GenericPopup>();
		Assert.NotNull(popup);
		Assert.Equal("Cannot remove", popup.m_TitleText.text);
		Run("click m_OkayButton");

		// The server refuses a goblin's kick too.
		ServerObj_Response answer = null;
		int tov = Me.guild.Members.First(m => m.Username == "Tov").PlayerID;
		GuildManager.Instance.KickMember(tov, r => answer = r);
		Until(() => answer != null, "no answer");
		Assert.False(answer.success);
		Assert.Equal(Messages.GUILD_RANK_TOO_LOW, answer.errorCode);
		Assert.NotNull(Me.guild.GetGuildMemberByID(tov));
		NoExceptions();
	}

	[Fact]
	public void APrivateGuildTakesAJoinRequestNotAJoin()
	{
		Run("call VillageManager.ButtonGuilds", "click m_SearchTab");
		Until(() => GameObject.Find("Mirror Court") != null, "the guild is not listed");
		Run("click Mirror Court");
		menu_GuildMembers page = Open<menu_GuildMembers>();
		Until(() => page.requestJoinButton.activeSelf, "no request button");
		Assert.False(page.joinButton.activeSelf);

		Run("call menu_GuildMembers.OnJoinClicked");
		Until(() => page.pendingGuildApprovalIds.Count == 1, "no request made");
		Assert.Equal(0, Me.guildId);
		NoExceptions();
	}
}
