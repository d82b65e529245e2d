/*
 * Process-wide static settings: a custom-settings-scene flag, a language code that defaults to EN,
 * and address and environment strings that start empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Settings
{
	public static bool loadCustomSettingsScene;

    // special functionalities
    public static string language = "EN";
	public static string serverAddress = string.Empty;
	public static string jsonAddress = string.Empty;
	public static string assetBundleAddress = string.Empty;
	public static string enviroment = string.Empty;
}
