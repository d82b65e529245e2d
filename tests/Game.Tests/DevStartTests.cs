// The dev start screen's tools, as a developer runs them: the options (quality, frame rate counter,
// social linking, the tutorial progress behind its "are you dev" question), the test battle path to
// the custom settings scene, and the battle tester, which fights the heroes and enemies chosen in its
// slots and comes back when the battle is over.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class DevStartTests : GameTest
{
	public DevStartTests()
	{
		// The host builds the bundle's blobs at start (the login reads AccountLevelDB's).
		BinData.Build(System.IO.Path.Combine(Application.dataPath, "Bundles"));
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
	}

	public override void Dispose()
	{
		if (ServerManager.Instance != null)
		{
			StartSceneManager.RestartGame();
		}
		SocialManager.Instance.userCheckinDone = false;
		DevCheats.ignoreSocialLinks = false;
		GSQuality.s_ForcedQuality = -1;
		base.Dispose();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
	}

	static string ActiveScene
	{
		get { return SceneManager.GetActiveScene().name; }
	}

	static bool InVillage()
	{
		return VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading();
	}

	static DevStartManager DevStartScreen()
	{
		if (ActiveScene != Program.FirstScene)
		{
			SceneManager.LoadScene(Program.FirstScene);
		}
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		return UnityEngine.Object.FindObjectOfType<DevStartManager>();
	}

	// A new player without the intro, in the village.
	static void StartToTheVillage(DevStartManager dev)
	{
		dev.newUserToggle.isOn = true;
		dev.doIntroToggle.isOn = false;
		dev.startGame();
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village, in " + ActiveScene);
	}

	[Fact]
	public void TheDevStartOptionsForceTheQualityAndKeepOneFrameRateCounter()
	{
		DevStartManager dev = DevStartScreen();

		// The quality combo box: its first entry leaves the quality to the device.
		dev.ButtonForceQuality(3);
		Assert.Equal(2, GSQuality.s_ForcedQuality);
		dev.ButtonForceQuality(0);
		Assert.Equal(-1, GSQuality.s_ForcedQuality);

		dev.ButtonFrameRateCounter();
		dev.ButtonFrameRateCounter();
		PlayerLoop.RunFrames(5);
		DMDebugFPSCounter counter = DMDebugFPSCounter.Get();
		Assert.NotNull(counter);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<DMDebugFPSCounter>());

		// It outlives the start and keeps a record of each state: the loading screen, the village.
		StartToTheVillage(dev);
		PlayerLoop.RunFrames(30);
		Assert.True(counter != null);
		string transcript = counter.GenerateFPSTranscript();
		Assert.Contains("State: LoadingScreen", transcript);
		Assert.Contains("State: Village.Menu_None", transcript);
		Assert.True(transcript.IndexOf("Village.Menu_None") < transcript.IndexOf("LoadingScreen"), transcript);

		dev.NukeCache();
	}

	[Fact]
	public void TheSocialToggleTurnedOffSetsTheCheatThatSkipsTheSignIn()
	{
		DevStartManager dev = DevStartScreen();
		Assert.True(dev.useSocialLinker.isOn);
		Commands.Click("useSocialLinker");
		Assert.False(dev.useSocialLinker.isOn);

		StartToTheVillage(dev);
		Assert.True(DevCheats.ignoreSocialLinks);
		Assert.Equal(0, PlayerPrefs.GetInt("devStart_useSocial"));
		Assert.True(SocialManager.Instance.userCheckinDone);
		Assert.False(SocialManager.Instance.authenticationDone);
		Assert.True(LoginManager.loggedIn);
	}

	[Fact]
	public void TheTutorialProgressPanelOpensForADevAndSetsTheProgress()
	{
		DevStartManager dev = DevStartScreen();
		DevTutorialProgress progress = UnityEngine.Object.FindObjectOfType<DevTutorialProgress>();
		Assert.NotNull(progress);
		GameObject panel = progress.transform.Find("m_DevPanel").gameObject;

		progress.OpenDevPanel();
		Commands.Click("m_NoButton");
		Assert.False(panel.activeSelf);
		progress.OpenDevPanel();
		Commands.Click("m_YesButton");
		Assert.True(panel.activeSelf);

		dev.newUserToggle.isOn = true;
		Commands.Type("m_DevProgressInputField", "7");
		Assert.Equal(7, PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY"));
		Assert.False(dev.newUserToggle.isOn);
		Commands.Type("m_DevProgressInputField", "-3");
		Assert.Equal(0, PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY"));
		Assert.Equal("0", progress.transform.Find("m_DevPanel/m_DevProgressInputField").GetComponent<UnityEngine.UI.InputField>().text);
	}

	[Fact]
	public void TheTestBattleGoesThroughTheStartToTheCustomSettingsScene()
	{
		List<string> scenes = new List<string>();
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => scenes.Add(scene.name);
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			DevStartScreen().testBattlePressed();
			Assert.True(PlayerLoop.RunUntil(() => ActiveScene == "CustomSettings", 1200), "no custom settings: " + string.Join(", ", scenes));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		Assert.DoesNotContain("LoginScene", scenes);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<menu_BattleTester>());
	}

	[Fact]
	public void TheBattleTesterFightsTheChosenHeroesAndComesBackWhenTheBattleIsOver()
	{
		// Before any login: the tester's data is loaded through the start, then its scene fills its lists.
		DevStartScreen().BattleTesterButton();
		Assert.True(PlayerLoop.RunUntil(() => ActiveScene == "CustomSettings" && !LoadingManager.Instance.IsLoading(), 1200), "no battle tester, in " + ActiveScene);
		menu_BattleTester tester = UnityEngine.Object.FindObjectOfType<menu_BattleTester>();
		Commands.Pick("menu_BattleTester/playerTeam1/dropdown", "(tim)");
		Commands.Pick("menu_BattleTester/playerTeam2/dropdown", "(nat)");
		Commands.Pick("menu_BattleTester/enemyTeam1/dropdown", "(goblin)");
		Commands.Pick("menu_BattleTester/enemyTeam2/dropdown", "(wolf)");
		Commands.Pick("menu_BattleTester/areaDropdown", "Forest");
		Assert.Equal(0, tester.battleDropdown.value);
		Commands.Click("fullAIToggle");
		Assert.True(tester.fullAIToggle.isOn);

		bool? playerWin = null;
		List<string> heroesUsed = null;
		BattleManager.battleOver onOver = (win, usedHeroes, defeatedEnemies) =>
		{
			playerWin = win;
			heroesUsed = usedHeroes.Select(hero => hero.character.id).ToList();
		};
		BattleManager.onBattleOver += onOver;
		try
		{
			Commands.Click("fightButton");
			Assert.True(PlayerLoop.RunUntil(() => BattleManager.Instance() != null, 600), "no battle, in " + ActiveScene);
			Assert.True(BattleInitData.isBattleTest);
			Assert.True(BattleInitData.fullAIOverride);
			Assert.Equal(-10, BattleInitData.GetBattleID());
			Assert.Equal("Forest", BattleInitData.map.name);
			Assert.Equal(new[] { "tim", "nat" }, BattleInitData.heroes.Select(hero => hero.id));
			Assert.Equal(new[] { "goblin", "wolf" }, BattleInitData.enemies.Single().Select(enemy => enemy.id));

			menu_BattleOptions.ToggleAutoBattle(true);
			Assert.True(PlayerLoop.RunUntil(() => playerWin != null, 20000), "the battle did not end");
		}
		finally
		{
			BattleManager.onBattleOver -= onOver;
		}
		Assert.Equal(new[] { "nat", "tim" }, heroesUsed.OrderBy(id => id));
		// With no player logged in, back to the tester (not the village); its button goes back to the dev start screen.
		Assert.True(PlayerLoop.RunUntil(() => ActiveScene == "BattleTester" && !LoadingManager.Instance.IsLoading(), 1200), "not back at the tester, in " + ActiveScene);
		Commands.Click("devStartButton");
		Assert.True(PlayerLoop.RunUntil(() => ActiveScene == Program.FirstScene, 10));
		// Its start then starts the game, not the tester.
		StartToTheVillage(DevStartScreen());
	}
}
