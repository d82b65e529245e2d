// The profile's jobs, each from the village of a logged-in player, as the README's host lines run
// them: a name refused for a bad word then accepted, the avatar changed, the language switched,
// the notifications queued outside the quiet hours, and a restart clearing the user.
using System;
using System.Collections.Generic;
using System.Linq;
using ca.emeraldcitygames.localnotifications;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ProfileTests : GameTest
{
	public ProfileTests()
	{
		VillageStart.Enter();
	}

	public override void Dispose()
	{
		VillageStart.Leave();
		base.Dispose();
		StopServer();
	}

	// The server's login state as a new process has it, once the village is left (VillageStart.Leave).
	internal static void StopServer()
	{
		LoginManager.Reset();
		Settings.serverAddress = string.Empty;
	}

	/// <summary>
	/// The player's own profile, opened from the village home's player panel.
	/// </summary>
	internal static menu_PlayerProfile OpenOwnProfile()
	{
		Commands.Click("m_ButtonProfile");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_PlayerProfile>() != null, 100), "no profile");
		PlayerLoop.RunFrames(10);
		return VillageManager.TryGetMenu<menu_PlayerProfile>();
	}

	internal static ServerObj_Response Wait(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response answer = null;
		send(r => answer = r);
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 100), "no answer");
		return answer;
	}

	static string Shown(string objectName)
	{
		return GameObject.Find(objectName).GetComponent<Text>().text;
	}

	[Fact]
	public void ANameWithABadWordIsRefusedThenACleanOneIsAccepted()
	{
		VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_AccountName);
		Commands.Call("menu_AccountName.Setup true");
		PlayerLoop.RunFrames(10);
		menu_AccountName menu = VillageManager.TryGetMenu<menu_AccountName>();

		// The name field's end of edit, as the scene wires it.
		Commands.Type("txtInputName", "Shitkicker");
		menu.InputDone();
		Assert.False(menu.buttSave.interactable);
		Assert.Equal(ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity, Shown("m_MessageText"));

		Commands.Type("txtInputName", "Brightblade");
		menu.InputDone();
		Assert.True(menu.buttSave.interactable);
		// The save button, as the scene wires it.
		Commands.Call("menu_AccountName.ButtonSave");
		Assert.True(PlayerLoop.RunUntil(() => !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_AccountName), 100));

		Assert.Equal("Brightblade", BlitzHelper.currentUser.GetUsername());
		Assert.Equal("Brightblade", Shown("m_PlayerNameText"));
		// The server keeps it.
		ServerObj_Response profile = Wait(done => ServerManager.Instance.SendMSG_getPlayerProfile(BlitzHelper.currentUser.ID, done));
		Assert.Equal("Brightblade", profile.stats.name);
	}

	[Fact]
	public void TheAvatarChangesToAnotherHeroOfThePlayer()
	{
		menu_PlayerProfile profile = OpenOwnProfile();
		Assert.Equal(86, BlitzHelper.currentUser.Stats.avatarClassID);

		// The player's own avatar leads to the avatar menu, which lists the player's heroes.
		profile.GetComponentInChildren<PlayerAvatar>().transform.Find("m_Button").GetComponent<Button>().onClick.Invoke();
		PlayerLoop.RunFrames(10);
		Commands.Click("Avatar_nat");
		PlayerLoop.RunFrames(10);
		Commands.Click("m_SelectButton");

		Assert.Equal(183, BlitzHelper.currentUser.Stats.avatarClassID);
		PlayerLoop.RunFrames(30);
		Assert.False(profile.GetComponentInChildren<subMenu_EditAvatar>(true).gameObject.activeSelf);
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_getPlayerProfile(BlitzHelper.currentUser.ID, done));
		Assert.Equal(183, answer.stats.avatarClassID);
	}

	[Fact]
	public void SwitchingTheLanguageReLocalizesTheTexts()
	{
		GameObject label = new GameObject("YesLabel");
		Text text = label.AddComponent<Text>();
		label.AddComponent<Localize>().Term = "TXT_UI_Generic_Yes";
		Assert.Equal("Yes", text.text);

		OpenOwnProfile();
		Commands.Click("m_OptionsTabButton");
		Commands.Click("Language_French");

		Assert.Equal("French", LocalizationManager.CurrentLanguage);
		Assert.Equal("FR", Settings.language);
		Assert.Equal("Oui", text.text);
		// A hero's name with no French text shows the source's first language's.
		Assert.Equal("Tim", GSCharacter.ByID("tim").localizedDisplayName);
	}

	[Fact]
	public void NotificationsAreQueuedOutsideTheQuietHours()
	{
		NotificationManager manager = Singleton<NotificationManager>.Instance;
		manager.Init();

		// What the queue does as the app goes to the background.
		manager.PrepNotifications();
		DateTime now = DateTime.Now;
		Dictionary<string, NotificationQueue.QueuedNotificationEntry> queued = manager.QueuedNotifications();

		// The new player holds a summon key and has not beaten battle 107: the key and inactivity reminders.
		Assert.Contains("LeftAppWithKeys", queued.Keys);
		Assert.Contains("Inactive02a", queued.Keys);
		int start = GSProperties.ByIdAsInt(NotificationManager.NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY);
		int end = GSProperties.ByIdAsInt(NotificationManager.NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY);
		int gap = GSProperties.ByIdAsInt(NotificationManager.NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY);
		foreach (NotificationQueue.QueuedNotificationEntry entry in queued.Values)
		{
			DateTime at = now.AddSeconds(entry.delay);
			Assert.True(at.Hour >= end && (at.Hour < start || (at.Hour == start && at.Minute == 0)), entry.id + " at " + at);
			Assert.Equal(LocUtil.Localize(GSNotifications.ByID(entry.id).displayText), entry.message);
		}
		// No reminder lands within the gap after one queued before it (the queue lists them in the order queued), once
		// shifted out of the quiet hours.
		NotificationQueue.QueuedNotificationEntry[] inOrder = queued.Values.ToArray();
		for (int i = 0; i < inOrder.Length; i++)
		{
			Assert.DoesNotContain(inOrder.Skip(i + 1), later => later.delay >= inOrder[i].delay && later.delay < inOrder[i].delay + gap);
		}
		// The key reminder waits out its cooldown before it is queued again.
		manager.CancelNotification("LeftAppWithKeys");
		manager.PrepNotifications();
		Assert.DoesNotContain("LeftAppWithKeys", manager.QueuedNotifications().Keys);
	}

	[Fact]
	public void ARestartClearsTheUserAndGoesBackToTheStartScene()
	{
		OpenOwnProfile();
		Commands.Click("m_OptionsTabButton");
		Commands.Click("m_LogoutButton");

		Assert.Null(BlitzHelper.currentUser);
		Assert.False(LoginManager.loggedIn);
		Assert.Equal(0, ServerManager.Instance.userID);
		Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "real_start_scene", 10));
		Assert.Null(VillageManager.Instance);
	}
}
