// The player's login against the game server stand-in: the endpoints fetched as StartSceneManager
// fetches them, then the login scene (LoginManager) logging in a new user or the kept one.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoginTests : GameTest
{
	public LoginTests()
	{
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
		Scenes.Register();
	}

	public override void Dispose()
	{
		base.Dispose();
		GameServer.Stop();
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
		LoginManager.Reset();
		Settings.serverAddress = string.Empty;
	}

	// What StartSceneManager does before the login scene: the endpoints file names the server.
	internal static void FetchEndpoints()
	{
		Settings.serverAddress = string.Empty;
		EndpointManager.Instance.StartCoroutine(EndpointManager.Instance.Initialize((url, endpoints) => Settings.serverAddress = endpoints.gameServer));
		Assert.True(PlayerLoop.RunUntil(() => !string.IsNullOrEmpty(Settings.serverAddress), 100), "no endpoints");
	}

	// The login scene, run until it has logged in (or given up).
	internal static void LoginScene()
	{
		SceneManager.LoadScene("LoginScene");
		PlayerLoop.RunUntil(() => LoginManager.loggedIn, 100);
	}

	// A new session of the app: the engine starts afresh, the PlayerPrefs file stays.
	private static void Restart()
	{
		LoginManager.Reset();
		PlayerLoop.Reset();
	}

	[Fact]
	public void NewUserThenSameUserAgain()
	{
		FetchEndpoints();
		LoginScene();

		Assert.True(LoginManager.loggedIn);
		LocalUser user = BlitzHelper.currentUser;
		Assert.NotNull(user);
		Assert.True(user.ID > 0);
		Assert.Equal(user.ID, BlitzPlayerPrefs.GetInt(LoginManager.USER_ID_KEY));
		Assert.True(user.currency[(int)LocalUser.CurrencyEnum.coins] > 0, "a new user starts with coins");

		Restart();
		FetchEndpoints();
		LoginScene();

		Assert.True(LoginManager.loggedIn);
		LocalUser again = BlitzHelper.currentUser;
		Assert.NotSame(user, again);
		Assert.Equal(user.ID, again.ID);
		Assert.Equal(user.GetUsername(), again.GetUsername());
		Assert.Equal(user.creationTimestamp, again.creationTimestamp);
		Assert.Equal(user.currency, again.currency);
		Assert.Equal(user.items, again.items);
	}

	[Fact]
	public void WrongPasswordIsRefused()
	{
		FetchEndpoints();
		LoginScene();
		int id = BlitzHelper.currentUser.ID;

		Restart();
		BlitzPlayerPrefs.SetString(LoginManager.PASSWORD_KEY, "0000");
		FetchEndpoints();
		LoginScene();
		Assert.False(LoginManager.loggedIn);
		Assert.Null(BlitzHelper.currentUser);

		int errorCode = 0;
		ServerManager.Instance.Login(id, "0000", (success, code) => errorCode = success ? -100 : code);
		PlayerLoop.RunUntil(() => errorCode != 0, 100);
		Assert.Equal(Messages.LOGIN_FAILED, errorCode);

		// The player sees the connection popup; its okay starts again, from the dev start screen.
		GenericPopup popup = UnityEngine.Object.FindObjectOfType<GenericPopup>();
		Assert.Equal(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue, popup.m_TitleText.text);
		Commands.Click("m_OkayButton");
		Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == Program.FirstScene, 30));
	}

	[Fact]
	public void NoServerNoLogin()
	{
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", "http://127.0.0.1:1/endpoints");
		bool called = false;
		EndpointManager.Instance.StartCoroutine(EndpointManager.Instance.Initialize((url, endpoints) => called = true));
		PlayerLoop.RunFrames(20);
		Assert.False(called);
		Assert.True(string.IsNullOrEmpty(Settings.serverAddress));

		int errorCode = 0;
		ServerManager.Instance.Login(0, null, (success, code) => errorCode = code);
		PlayerLoop.RunUntil(() => errorCode != 0, 100);
		Assert.Equal(ServerManager.ERROR_NO_ANSWER, errorCode);
		Assert.Null(BlitzHelper.currentUser);
	}
}
