// The rules the profile's jobs rest on: names (bad words, generated names, the paid rename),
// avatars, other players' profiles, the notifications' gap and quiet hours, the story popup, the
// audio settings, the language components, the rating prompt's limit and the attribution events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using ca.emeraldcitygames.localnotifications;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class ProfileRulesTests : GameTest
{
	/// <summary>
	/// Every test runs with the village entered, and Dispose leaves it again.
	/// </summary>
	public ProfileRulesTests()
	{
		VillageStart.Enter();
	}

	/// <summary>
	/// Teardown reverses setup: the village is left first, the base cleanup runs next, and the
	/// server reached through ProfileTests is stopped last.
	/// </summary>
	public override void Dispose()
	{
		VillageStart.Leave();
		base.Dispose();
		ProfileTests.StopServer();
	}

	/// <summary>
	/// GameObject.Find skips inactive objects and returns null for them, so a missing or hidden
	/// label throws here rather than reading as an empty string.
	/// </summary>
	static string Shown(string objectName)
	{
		return GameObject.Find(objectName).GetComponent<Text>().text;
	}

	// ---- names ----

	[Theory]
	[InlineData("Shitkicker", true)]
	[InlineData("BigFUCKer", true)]
	[InlineData("Scunthorpe", true)]
	[InlineData("Brightblade", false)]
	public void BadWordsAreFoundInAnyCaseAnywhereInTheName(string name, bool bad)
	{
		Assert.Equal(bad, BadwordsFilter.ContainsBadWords(name));
		// The check and the censor must agree: a name flagged bad must also come back with stars
		// in it, and a good one without.
		Assert.Equal(bad, BadwordsFilter.CensorBadWords(name).Contains("***"));
	}

	[Fact]
	public void GeneratedNamesAreValidAndMadeOfTheNameComponents()
	{
		// Joins the ids of every name component in one segment into an alternation, so ids a and b
		// give the pattern text a|b.
		Func<NameSegment, string> parts = segment => string.Join("|", GSNameComponents.data.Values.Where(c => c.segment == segment).Select(c => c.id));
		// Anchored at both ends: an optional prefix, zero to two body parts and an optional
		// suffix, with nothing else allowed in the name.
		Regex made = new Regex("^(" + parts(NameSegment.prefix) + ")?(" + parts(NameSegment.body) + "){0,2}(" + parts(NameSegment.suffix) + ")?$");
		// Fifty draws because names are random; each assert carries the name, so a failure reports
		// the offending one.
		for (int i = 0; i < 50; i++)
		{
			string name = GameUtil.GenerateName();
			Assert.True(menu_AccountName.validate(name), name);
			Assert.Matches(made, name);
		}
	}

	[Fact]
	public void ThePaidRenameIsRefusedWithoutTheCrownsAndForABadWord()
	{
		int cost = GSProperties.ByIdAsInt("rename player cost crowns");
		long crowns = CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE);
		// This precondition is asserted so that the unchanged name and crowns checked later come
		// from the missing crowns rather than from a rich test player.
		Assert.True(crowns < cost, "a new player cannot pay a rename");
		string name = BlitzHelper.currentUser.GetUsername();
		ProfileTests.OpenOwnProfile();
		Commands.Click("m_EditNameButton");
		// Ten frames let the rename sheet open and fill in its price before it is read.
		PlayerLoop.RunFrames(10);
		Assert.Equal(GameUtil.FormatNumber(cost), Shown("m_BuyCostText"));

		// The profanity message is shown even though this player also cannot pay, so the bad-word
		// check answers before any payment check.
		Commands.Type("m_InputField", "Shitkicker");
		Commands.Click("m_BuyButton");
		Assert.Equal(ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity, Shown("m_MessageText"));

		// A good name without the crowns: nothing is sent, the sheet stays.
		Commands.Type("m_InputField", "Brightblade");
		Commands.Click("m_BuyButton");
		// Thirty frames give any reply time to arrive, so an unchanged name and crown count mean
		// nothing was sent, not that an answer was still pending.
		PlayerLoop.RunFrames(30);
		Assert.Equal(name, BlitzHelper.currentUser.GetUsername());
		Assert.Equal(crowns, CurrencyManager.getCurrency(CurrencyManager.HARD_CURRENCY_TYPE));
		// Find sees only active objects, so a non-null buy button means the sheet is still open.
		Assert.True(GameObject.Find("m_BuyButton") != null);
	}

	// ---- avatars and profiles ----

	[Fact]
	public void TheServerRefusesAnAvatarOfAHeroThePlayerLacks()
	{
		// Class 5 must be missing from the player's units, or the refusal would not be about
		// ownership.
		Assert.False(BlitzHelper.currentUser.units.Values.Any(unit => unit.classID == 5));

		// Wait turns the callback-style request into a returned response.
		ServerObj_Response answer = ProfileTests.Wait(done => ServerManager.Instance.SendMSG_changeAvatar(5, done));

		Assert.False(answer.success);
		Assert.Equal(Messages.UNKNOWN_ID, answer.errorCode);
	}

	[Fact]
	public void AnotherPlayersProfileShowsHisHeroesButNoEditingOrOptions()
	{
		int first = BlitzHelper.currentUser.ID;
		bool done = false;
		// Logging in with id 0 switches the current user to a different player, so the first
		// player's profile becomes someone else's.
		ServerManager.Instance.Login(0, null, (ok, code) => done = ok);
		// Login answers through a callback, so frames are run until it fires, for at most 100
		// frames.
		Assert.True(PlayerLoop.RunUntil(() => done, 100));
		Assert.NotEqual(first, BlitzHelper.currentUser.ID);

		VillageManager.Instance.OpenPlayerProfile(first);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_PlayerProfile>() != null, 100));
		PlayerLoop.RunFrames(10);

		Assert.Equal("Player" + first, Shown("m_PlayerNameText"));
		// Neither the name edit button nor the options tabs exist on another player's profile; a
		// null from Find covers both absent and hidden.
		Assert.Null(GameObject.Find("m_EditNameButton"));
		Assert.Null(GameObject.Find("m_TabSelection"));
		Commands.Click("m_SeeAllHeroesButton");
		PlayerLoop.RunFrames(10);
		// Exactly three hero items are expected, the first player's whole list.
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<listItem_PlayerProfileCharacter>().Length);
		// His strongest heroes in the favourite slots.
		Assert.NotNull(GameObject.Find("m_FavoriteHeroes2"));
		Assert.Null(GameObject.Find("m_FavoriteHeroes3"));
	}

	[Fact]
	public void AGuildMembersProfileShowsHisGuildAndLeadsToItAndBack()
	{
		// A computer-run player in a guild (the server stand-in's world).
		ServerObj_Response member = null;
		int id = 0;
		// Scans ids 1 to 99 and stops at the first found profile with a non-empty guild name,
		// since the loop condition ends once member is set.
		for (int i = 1; i < 100 && member == null; i++)
		{
			ServerObj_Response answer = ProfileTests.Wait(done => ServerManager.Instance.SendMSG_getPlayerProfile(i, done));
			if (answer.found && !string.IsNullOrEmpty(answer.stats.guildName))
			{
				member = answer;
				id = i;
			}
		}
		// Fails when none of those ids belongs to a guild member.
		Assert.NotNull(member);

		VillageManager.Instance.OpenPlayerProfile(id);
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_PlayerProfile>() != null, 100));
		PlayerLoop.RunFrames(10);
		Assert.Equal(member.stats.guildName, Shown("m_PlayerGuildNameText"));
		Assert.NotNull(GameObject.Find("m_OfflineText"));

		// Kept so the test can later check that this same menu is hidden and then brought back.
		menu_PlayerProfile profile = VillageManager.TryGetMenu<menu_PlayerProfile>();
		Commands.Click("m_ViewGuildButton");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_GuildMembers>() != null, 100));
		// Opening the guild hides the profile menu rather than destroying it.
		Assert.False(profile.gameObject.activeSelf);

		// A member's profile over it (as the members list opens one) is a menu of its own.
		VillageManager.Instance.OpenPlayerProfile(BlitzHelper.currentUser.ID);
		menu_PlayerProfile own = null;
		// The new profile is any profile menu other than the first one; the assignment inside the
		// condition keeps it for the checks below.
		Assert.True(PlayerLoop.RunUntil(() => (own = UnityEngine.Object.FindObjectsOfType<menu_PlayerProfile>().FirstOrDefault(menu => menu != profile)) != null, 100));
		// A single avatar shows the second profile built its own avatar without doubling it.
		Assert.Single(own.GetComponentsInChildren<PlayerAvatar>());
		// Closing the own profile, then the guild menu, must bring back the hidden profile with
		// its avatar and guild name as they were.
		own.CloseMenu();
		Commands.Click("m_CloseButton");
		PlayerLoop.RunFrames(30);
		Assert.True(profile.gameObject.activeInHierarchy);
		Assert.Single(profile.GetComponentsInChildren<PlayerAvatar>());
		Assert.Equal(member.stats.guildName, Shown("m_PlayerGuildNameText"));
	}

	[Fact]
	public void TheLeagueAndAwardsButtonsExplainWhatIsMissing()
	{
		ProfileTests.OpenOwnProfile();

		Commands.Click("m_LifetimeAwardsButton");
		// Each button opens the tooltip whose header matches the named entry, both read through
		// Tooltip.Get.
		Assert.Equal(GSTooltip.ByID("NoLifetimeAwards").localizedHeaderText, Tooltip.Get().m_FullHeaderText.text);
		Commands.Click("m_LeagueTooltipButton");
		Assert.Equal(GSTooltip.ByID("League01").localizedHeaderText, Tooltip.Get().m_FullHeaderText.text);
	}

	// As the pets menu and the battle's skill buttons open theirs: shown for a time, then closed.
	[Fact]
	public void ATooltipOpenedForATimeClosesByItselfOnceItIsUp()
	{
		Tooltip tooltip = Tooltip.Get();
		tooltip.OpenTooltip("NoLifetimeAwards", 3f);
		PlayerLoop.RunFrames(80);                 // 2.7 s
		Assert.True(tooltip.IsOpen());
		PlayerLoop.RunFrames(20);                 // 3.3 s
		Assert.False(tooltip.IsOpen());

		// The overload that takes the entry itself follows the same timing: 40 frames, about 1.3 s
		// at the pace noted above, outlast a 1 s duration.
		tooltip.OpenTooltip(GSTooltip.ByID("League01"), 1f);
		PlayerLoop.RunFrames(40);
		Assert.False(tooltip.IsOpen());
	}

	[Fact]
	public void AnUnknownPlayersProfileIsAPopup()
	{
		// No profile exists for 999 here, so instead of a profile menu a message popup reports an
		// unknown user.
		VillageManager.Instance.OpenPlayerProfile(999);
		PlayerLoop.RunFrames(30);

		Assert.Null(VillageManager.TryGetMenu<menu_PlayerProfile>());
		Assert.Equal(ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser, Shown("m_MessageText"));
	}

	[Fact]
	public void LifetimeAwardsShowNewestFirstWithTheAwardOfTheirRank()
	{
		// Built by hand with two awards for the same leaderboard: the older at rank 4 and the
		// newer at rank 1.
		ServerObj_Response response = new ServerObj_Response
		{
			found = true,
			heroes = new Dictionary<int, profileHeroObj>(),
			stats = new profileStatsObj
			{
				lifetimeAwards = new[]
				{
					Newtonsoft.Json.JsonConvert.DeserializeObject<LifetimeAward>("{\"linkingID\":\"lb1\",\"rank\":4,\"timestamp\":1600000000}"),
					Newtonsoft.Json.JsonConvert.DeserializeObject<LifetimeAward>("{\"linkingID\":\"lb1\",\"rank\":1,\"timestamp\":1700000000}"),
				},
			},
		};
		PlayerProfile profile = new PlayerProfile(response, 999);
		submenu_PlayerProfileLifetimeAwards menu = new GameObject("awards").AddComponent<submenu_PlayerProfileLifetimeAwards>();

		// Setup fills the list at once, as no frames run before the items are read.
		menu.Setup(profile);

		// Newest first puts the rank 1 award, timestamp 1700000000, ahead of the rank 4 one with
		// 1600000000.
		listItem_LifetimeAward[] items = menu.GetComponentsInChildren<listItem_LifetimeAward>();
		Assert.Equal(2, items.Length);
		Assert.Equal("#1", items[0].transform.Find("m_RankText").GetComponent<Text>().text);
		Assert.Equal(GSLifetimeAward.ByID("award_1").LocalizedName, items[0].transform.Find("m_NameText").GetComponent<Text>().text);
		// Rank 4 maps to award_10 and rank 1 to award_1, so the award id is not simply the rank.
		Assert.Equal(GSLifetimeAward.ByID("award_10").LocalizedName, items[1].transform.Find("m_NameText").GetComponent<Text>().text);
	}

	// ---- notifications ----

	static float SecondsUntil(DateTime at)
	{
		// Seconds from now until a local time, as the float the queue takes; the result is
		// negative for a past time.
		return (float)(at - DateTime.Now).TotalSeconds;
	}

	[Fact]
	public void ANotificationDueInTheQuietHoursMovesToTheirEdge()
	{
		NotificationManager manager = Singleton<NotificationManager>.Instance;
		manager.Init();
		// All times are set from tomorrow, so they lie in the future whatever hour the test runs.
		DateTime tomorrow = DateTime.Today.AddDays(1);

		manager.QueueNotification("Inactive01a", SecondsUntil(tomorrow.AddHours(3).AddMinutes(40)));
		manager.QueueNotification("BrawlWillEnd", SecondsUntil(tomorrow.AddDays(1).AddHours(23).AddMinutes(15)));

		DateTime early = DateTime.Now.AddSeconds(manager.QueuedNotifications()["Inactive01a"].delay);
		DateTime late = DateTime.Now.AddSeconds(manager.QueuedNotifications()["BrawlWillEnd"].delay);
		// The 3:40 notification is expected five hours later at 8:40, and the 23:15 one two days
		// on is pulled back to 22:00.
		Assert.Equal(tomorrow.AddHours(8).AddMinutes(40), early, TimeSpan.FromSeconds(5));
		Assert.Equal(tomorrow.AddDays(1).AddHours(22), late, TimeSpan.FromSeconds(65));
	}

	[Fact]
	public void OfTwoNotificationsWithinTheGapTheHigherPriorityStays()
	{
		NotificationManager manager = Singleton<NotificationManager>.Instance;
		manager.Init();
		// Noon tomorrow keeps both times in the future and away from the night hours tested above.
		float noon = SecondsUntil(DateTime.Today.AddDays(1).AddHours(12));
		int gap = GSProperties.ByIdAsInt(NotificationManager.NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY);
		// Both cases below depend on Inactive01a outranking QuestComplete.
		Assert.True(GSNotifications.ByID("Inactive01a").priority > GSNotifications.ByID("QuestComplete").priority);

		// A lower one landing after a higher one within the gap is dropped.
		manager.QueueNotification("Inactive01a", noon);
		// Ten minutes apart; both cases rely on that lying within the gap.
		manager.QueueNotification("QuestComplete", noon + 600);
		Assert.DoesNotContain("QuestComplete", manager.QueuedNotifications().Keys);

		// A higher one landing after a lower one within the gap pushes it one gap later.
		manager.CancelNotification("Inactive01a");
		manager.QueueNotification("QuestComplete", noon);
		manager.QueueNotification("Inactive01a", noon + 600);
		Dictionary<string, NotificationQueue.QueuedNotificationEntry> queued = manager.QueuedNotifications();
		// With a gap of G seconds: QuestComplete at noon and Inactive01a at noon+600 end as
		// Inactive01a at noon+600 and QuestComplete at noon+600+G, each within a second.
		Assert.Equal(noon + 600, queued["Inactive01a"].delay, 1f);
		Assert.Equal(noon + 600 + gap, queued["QuestComplete"].delay, 1f);
	}

	[Fact]
	public void ThePushRouteSchedulesEachTypeOnceAPeriodOnTheServer()
	{
		PushNotifications push = new GameObject("push").AddComponent<PushNotifications>();
		push.Init(false);

		// Scheduled twice with the same type; one stored entry per type holds a single due time.
		push.ScheduleNotification(NotificationType.BrawlEnding, "The brawl ends soon", "", 3600);
		push.ScheduleNotification(NotificationType.BrawlEnding, "The brawl ends soon", "", 3600);
		PlayerLoop.RunFrames(30);

		// The entry is the due moment in ticks, expected one hour from now within five seconds.
		Assert.Equal(DateTime.Now.AddSeconds(3600).Ticks, long.Parse(PlayerPrefs.GetString("PushNotification_BrawlEnding")), (double)TimeSpan.FromSeconds(5).Ticks);
	}

	[Fact]
	public void TheMailDotShowsWhileThereIsMail()
	{
		MailCheckImage check = new GameObject("mail").AddComponent<MailCheckImage>();
		Image dot = check.transform.Find("imgNotification").GetComponent<Image>();

		// No frames run between the updates, so the dot follows each mail update at once: hidden
		// for none, shown for one.
		MailManager.UpdateMail(new Mail[0]);
		Assert.False(dot.gameObject.activeSelf);
		MailManager.UpdateMail(new[] { new Mail() });
		Assert.True(dot.gameObject.activeSelf);
	}

	// ---- story ----

	[Fact]
	public void AStoryPopupStepsThroughItsEntriesAndSendsItsHideKey()
	{
		DB.StoryDB.BattleStory story = DB.StoryDB.GetStoryEntry(101, 0, 0);
		bool completed = false;

		PopupManager.Instance().NewStoryPopup(story, () => completed = true);
		Assert.True(PopupManager.Instance().IsPopupActive());
		// The canvas holds other message texts that are hidden or blank, so only the active,
		// non-empty one is compared with the first entry.
		Assert.Equal(LocUtil.Localize(story.storyEntry[0].txt), GameObject.Find("PopupCanvas(Clone)").GetComponentsInChildren<Text>().First(t => t.name == "m_MessageText" && t.gameObject.activeInHierarchy && t.text.Length > 0).text);
		// The hide key reaches the user while the popup is still up, before any click.
		Assert.True(PlayerLoop.RunUntil(() => BlitzHelper.currentUser.HasKey(story.hideKey), 100), "the hide key");

		Commands.Click("m_ContinueScreenwideButton");
		Assert.False(completed);
		// Completion comes on the second click, so this story has two steps.
		Commands.Click("m_ContinueScreenwideButton");
		Assert.True(completed);
		Assert.False(PopupManager.Instance().IsPopupActive());
		// With the hide key now on the user, the story's key check fails.
		Assert.False(story.ValidateKeys());
	}

	// ---- audio ----

	static float Mixer(string name)
	{
		// Reads an exposed mixer parameter through the first group bus; GetFloat returns false for
		// an unknown name, which fails the assert instead of yielding a default.
		float value;
		Assert.True(MasterAudio.GroupBuses[0].mixerChannel.audioMixer.GetFloat(name, out value));
		return value;
	}

	[Fact]
	public void TheVillagePlaysItsMusicAndTheVolumesReachTheMixer()
	{
		AudioManager audio = Singleton<AudioManager>.Instance;
		audio.SetGameState(AudioManager.GameState.VILLAGE);
		// Two frames for the village music to start playing.
		PlayerLoop.RunFrames(2);
		Assert.True(MasterAudio.Instance.transform.Find("ms_village").GetComponent<SoundGroupVariation>().IsPlaying);

		audio.SetMusicEnabled(false);
		Assert.False(audio.IsMusicEnabled());
		// Music off puts its parameter at VOLUMES[0], while sound effects, still on, sit at
		// VOLUMES[1].
		Assert.Equal(AudioManager.VOLUMES[0], Mixer("MusicVolume"));
		Assert.Equal(AudioManager.VOLUMES[1], Mixer("SfxVolume"));
		audio.SetSFXEnabled(false);
		Assert.Equal(AudioManager.VOLUMES[0], Mixer("SfxVolume"));
	}

	[Fact]
	public void TheOptionsToggleTheMusicAndTheSoundEffects()
	{
		ProfileTests.OpenOwnProfile();
		Commands.Click("m_OptionsTabButton");

		Commands.Click("m_MusicToggle");
		Assert.False(Singleton<AudioManager>.Instance.IsMusicEnabled());
		Assert.True(Singleton<AudioManager>.Instance.IsSFXEnabled());
		Commands.Click("m_SFXToggle");
		Assert.False(Singleton<AudioManager>.Instance.IsSFXEnabled());
		// The stand-in's device is no high-quality one: the start set the low quality.
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Commands.Click("m_HighQualityToggle");
		// Switching to high quality also applies the frame rate from the high quality property.
		Assert.Equal(1, QualitySettings.GetQualityLevel());
		Assert.Equal(GSProperties.ByIdAsInt("high quality target framerate"), Application.targetFrameRate);
	}

	[Fact]
	public void SoundButtonsPlayTheirSound()
	{
		GameObject button = new GameObject("button");
		button.AddComponent<Button>();
		button.AddComponent<PlaySFXButton>().buttonType = AudioManager.ButtonType.GENERIC;
		PlaySFX sfx = new GameObject("sfx").AddComponent<PlaySFX>();
		sfx.audioEvent = "ui_reward";
		PlayerLoop.RunFrames(2);
		Assert.NotNull(MasterAudio.Instance.transform.Find("ui_reward"));

		// Each played sound adds one child under MasterAudio, so a click is measured as a change
		// in the child count.
		int sounds = MasterAudio.Instance.transform.childCount;
		// Invoking onClick directly skips input handling; the PlaySFXButton on the same object
		// reacts to it.
		button.GetComponent<Button>().onClick.Invoke();
		Assert.Equal(sounds + 1, MasterAudio.Instance.transform.childCount);
	}

	// ---- language ----

	[Fact]
	public void TheLanguageComponentsSwitchKnownLanguagesOnly()
	{
		Text text = new GameObject("label").AddComponent<Text>();
		// The term is expected to read Non in French and No in English.
		text.gameObject.AddComponent<Localize>().Term = "TXT_UI_Generic_No";
		GameObject switcher = new GameObject("switcher");

		switcher.AddComponent<tk2dChangeLanguage>().SetLanguage_French();
		Assert.Equal("Non", text.text);
		// An unknown language name leaves the current one in place, so the label stays French.
		switcher.AddComponent<dfSetLanguage>().Language = "Klingon";
		// SendMessage calls OnClick on each component of the switcher that has one.
		switcher.SendMessage("OnClick");
		Assert.Equal("Non", text.text);
		switcher.GetComponent<dfSetLanguage>().Language = "English";
		switcher.SendMessage("OnClick");
		Assert.Equal("No", text.text);
	}

	[Fact]
	public void FixedTextsFollowTheSettingsLanguageWhenShown()
	{
		// The language is set before the component exists; one frame lets it read the setting and
		// fill in the text.
		Settings.language = "FR";
		Text text = new GameObject("loading").AddComponent<Text>();
		text.gameObject.AddComponent<LocalizedText>().textID = "txt_loading";
		PlayerLoop.RunFrames(1);

		Assert.Equal("Chargement...", text.text);
	}

	[Fact]
	public void OneLanguageItemIsHighlightedTheCurrentOne()
	{
		ProfileTests.OpenOwnProfile();
		Commands.Click("m_OptionsTabButton");
		// True when that language's item shows its highlight.
		Func<string, bool> lit = language => GameObject.Find("Language_" + language).GetComponent<LanguageItem>().highlight.enabled;
		Assert.True(lit("English"));
		Assert.False(lit("French"));

		Commands.Click("Language_French");

		Assert.False(lit("English"));
		Assert.True(lit("French"));
		// The static currentLanguageSelected points at the clicked item.
		Assert.Same(GameObject.Find("Language_French").GetComponent<LanguageItem>(), LanguageItem.currentLanguageSelected);
	}

	// ---- rating and attribution ----

	[Fact]
	public void TheRatingPromptComesAtMostThreeTimesAYear()
	{
		// Three prompts are allowed; the fourth check fails until ClearData resets the record.
		for (int i = 0; i < 3; i++)
		{
			Assert.True(Rating.CanRate());
			Rating.Rate();
		}
		Assert.False(Rating.CanRate());

		Rating.ClearData();
		Assert.True(Rating.CanRate());
	}

	[Fact]
	public void TheLongOfferwallEventIsSentAtItsLevelOnly()
	{
		// Accessing the instance is enough for the init call to be recorded in AppsFlyer.Calls.
		Singleton<AppsFlyerManager>.Instance.GetType();
		int level = GSProperties.ByIdAsInt(AppsFlyerManager.S_APSSFLYER_OFFERWALL_TALL);
		Assert.Contains(AppsFlyer.Calls, call => call.Method == "init");

		// One level below the property nothing is sent; at the level the event goes out, so
		// exactly one trackRichEvent call is recorded.
		BlitzHelper.currentUser.SetLevel(level - 1);
		AppsFlyerManager.CheckTallOfferwall(true);
		BlitzHelper.currentUser.SetLevel(level);
		AppsFlyerManager.CheckTallOfferwall(true);

		AppsFlyer.Call[] events = AppsFlyer.Calls.Where(call => call.Method == "trackRichEvent").ToArray();
		Assert.Single(events);
		Assert.Equal("af_offerwall_long", events[0].Args[0]);
		// The second argument is a string dictionary whose user_id is the current user's id as
		// text.
		Assert.Equal(BlitzHelper.currentUser.ID.ToString(), ((Dictionary<string, string>)events[0].Args[1])["user_id"]);
	}
}
