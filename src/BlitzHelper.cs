/*
 * Static shared state: version string, start-scene flag, player-pref key suffix and current user.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using Core;
using DG.Tweening;

public class BlitzHelper {
	public static string internalVersion = "0.001";
	public static bool startSceneRan = false;
	public static string playerPrefType;
	public static LocalUser currentUser;
}
