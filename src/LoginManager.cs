using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The login scene's root. It logs in the account whose user id and password DevStartManager keeps
/// in BlitzPlayerPrefs ("userID", "userPass"), or, when none is kept, makes a new account and keeps
/// its id and password there. Once logged in (BlitzHelper.currentUser filled, loggedIn set) it goes
/// back to the start scene, whose logged-in path goes on to the game. A failed login shows a popup.
/// </summary>
public class LoginManager : MonoBehaviour
{
	public const string USER_ID_KEY = "userID";
	public const string PASSWORD_KEY = "userPass";

	/// <summary>
	/// The BlitzPlayerPrefs key of the guild whose joining is to be notified.
	/// </summary>
	public const string GUILD_ID_FOR_JOIN_NOTIFICATION = "guildIDForJoinNotification";

	public static bool loggedIn;

	IEnumerator Start()
	{
		if (!loggedIn)
		{
			bool done = false;
			LogIn(success => done = true);
			while (!done)
			{
				yield return null;
			}
		}
		if (loggedIn)
		{
			SceneManager.LoadScene("StartScene");
		}
		else
		{
			// Refused: the connection popup, whose okay starts again (RestartGame: the dev start screen).
			LoadingManager.Instance.HideBigLoad();
			PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_Issue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_CouldNotConnect, StartSceneManager.RestartGame);
		}
	}

	/// <summary>
	/// Logs in the kept account, or a new one; done gets whether it worked.
	/// </summary>
	public static void LogIn(System.Action<bool> done)
	{
		int userID = 0;
		string password = null;
		if (BlitzPlayerPrefs.HasKey(USER_ID_KEY) && BlitzPlayerPrefs.HasKey(PASSWORD_KEY))
		{
			userID = BlitzPlayerPrefs.GetInt(USER_ID_KEY);
			password = BlitzPlayerPrefs.GetString(PASSWORD_KEY);
		}
		ServerManager.Instance.Login(userID, password, (success, errorCode) =>
		{
			if (success)
			{
				BlitzPlayerPrefs.SetInt(USER_ID_KEY, ServerManager.Instance.userID);
				BlitzPlayerPrefs.SetString(PASSWORD_KEY, ServerManager.Instance.password);
				loggedIn = true;
			}
			else
			{
				Debug.LogError("LoginManager: the login of user " + userID + " failed, errorCode " + errorCode);
			}
			if (done != null)
			{
				done(success);
			}
		});
	}

	/// <summary>
	/// Logged out (StartSceneManager.RestartGame): the next login scene logs in again.
	/// </summary>
	public static void Reset()
	{
		loggedIn = false;
		BlitzHelper.currentUser = null;
	}
}
