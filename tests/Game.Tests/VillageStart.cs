// The way into the village for tests of the village's own parts: as in the game, a logged-in player's
// start (the server stand-in, the dev start screen, a new player or the kept one, without the intro),
// the menus the village queues by itself closed; and the way out, the game's own restart.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public static class VillageStart
{
	static bool InVillage()
	{
		return VillageManager.Instance != null && VillageManager.Instance.IsReady() && !LoadingManager.Instance.IsLoading();
	}

	public static VillageManager Enter(bool newUser = true)
	{
		// The host builds the bundle's blobs at start (the login reads AccountLevelDB's).
		BinData.Build(System.IO.Path.Combine(Application.dataPath, "Bundles"));
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
		SceneManager.LoadScene(Program.FirstScene);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<DevStartManager>() != null, 10));
		PlayerLoop.RunFrame();
		DevStartManager dev = UnityEngine.Object.FindObjectOfType<DevStartManager>();
		dev.newUserToggle.isOn = newUser;
		dev.doIntroToggle.isOn = false;
		dev.startGame();
		Assert.True(PlayerLoop.RunUntil(InVillage, 1200), "no village, in " + SceneManager.GetActiveScene().name);
		int home = 0;
		Assert.True(PlayerLoop.RunUntil(() =>
		{
			VillageManager.Instance.CloseAllMenus();
			home = VillageManager.Instance.AtVillageHome() ? home + 1 : 0;
			return home > 60;
		}, 300), "the village does not stay at home");
		return VillageManager.Instance;
	}

	public static void Leave()
	{
		if (ServerManager.Instance != null)
		{
			StartSceneManager.RestartGame();
		}
		SocialManager.Instance.userCheckinDone = false;
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
	}
}
