/*
 * Wraps Unity PlayerPrefs and appends a game-mode suffix to every key, so dev, stable, rc and
 * release builds keep separate saved values on one device. setupGameMode must run before any read
 * or write for the suffix to apply; keys touched earlier are stored unsuffixed.
 */
using UnityEngine;
using Core;

public class BlitzPlayerPrefs {
	public const string CURRENT_LOGIN = "currentLogin";

	public static bool HasKey(string key) {
		key = getBlitzKey(key);
		return PlayerPrefs.HasKey(key);
	}

	public static string GetString(string key, string defaultValue = null) {
		key = getBlitzKey(key);
		// A null default is passed on as an empty string.
		return PlayerPrefs.GetString(key, defaultValue ?? "");
	}

	public static int GetInt(string key, int defaultValue = 0) {
		key = getBlitzKey(key);
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	public static void SetInt(string key, int value) {
		key = getBlitzKey(key);
		PlayerPrefs.SetInt(key, value);
	}

	public static void DeleteKey(string key) {
		key = getBlitzKey(key);
		PlayerPrefs.DeleteKey(key);
	}

	public static void SetString(string key, string val) {
		key = getBlitzKey(key);
		PlayerPrefs.SetString(key, val);

	}

	private static string getBlitzKey(string key) {
		// Blitz Specific Code \\
		if (BlitzHelper.playerPrefType != null) {
			// Example: key "currentLogin" in Dev mode becomes "currentLogindev".
			key = key + BlitzHelper.playerPrefType;
		}
		// End Blitz Specific Code \\
		return key;
	}

	public enum GameMode {
		Dev,
		Stable,
		RC,
		Release
	}

	/// <summary>
	/// Takes effect only on the first call; later calls return early, so the mode is fixed for the
	/// rest of the run.
	/// </summary>
	public static void setupGameMode(GameMode gameMode) {
		// Only SetOnce
		if (BlitzHelper.playerPrefType != null) {
			return;
		}
		switch(gameMode) {
		case GameMode.Dev:
			BlitzHelper.playerPrefType = "dev";
			break;
		case GameMode.Release:
			BlitzHelper.playerPrefType = "release";
			break;
		case GameMode.Stable:
			BlitzHelper.playerPrefType = "stable";
			break;
		case GameMode.RC:
			BlitzHelper.playerPrefType = "rc";
			break;
		default:
			BlitzHelper.playerPrefType = null;
			break;
		}
	}
}
