/*
 * Signs the player in to Google Play Games through Unity's Social API and exposes the user's id
 * and name, score reporting and the achievements UI. Authenticate stores the caller's callback,
 * configures and activates the Play Games platform, then starts sign-in. The result flows through
 * androidAuthenticated into authenticated, which sets the status flags and invokes the stored
 * callback once. The getters, score report and achievements call check authenticationDone first
 * and do nothing or return an empty string until sign-in has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Core;
using UnityEngine.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public class SocialManager : SingletonWithoutMonoBehaviour<SocialManager>
{
	public bool userCheckinDone = false;
	public bool authenticationDone = false;
	public bool authenticationSuccessful = false;

	private Action<bool> onComplete;

	private Dictionary<string, string> gcData = new Dictionary<string, string>();

	/// <summary>
	/// Only clears authenticationDone; authenticationSuccessful keeps its last value.
	/// </summary>
	public void Reset()
	{
		authenticationDone = false;
	}

	public void Authenticate(Action<bool> onComplete)
	{
		// When Play Services is missing, the callback fires at once with false and the flags stay
		// unchanged, so the getters keep returning empty strings.
		if (!IsPlayServicesAvailable()) {
			onComplete(false);
			Debug.LogWarning ("[SOCIAL TEST] no Google Play Services available");
			return;
		}

		this.onComplete = onComplete;
		Debug.LogWarning ("[SOCIAL TEST] init'ing gplay");
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration
		    .Builder()
		    .RequestServerAuthCode(false)
		    .RequestIdToken()
		    .Build();
		// Read before the platform is initialized; it is only logged as present or not.
		string auth = PlayGamesPlatform.Instance.GetServerAuthCode ();
		Debug.LogWarning ("[SOCIAL TEST] authCode received: " + !string.IsNullOrEmpty(auth));
		PlayGamesPlatform.InitializeInstance(config);
		// recommended for debugging:
		PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();
		Social.localUser.Authenticate(androidAuthenticated);
	}

	public bool IsPlayServicesAvailable(){
		AndroidJavaClass apiAvailability = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
		AndroidJavaObject m_instance = apiAvailability.CallStatic<AndroidJavaObject>("getInstance");

		AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

		// Zero is the Play Services success result; any other code counts as unavailable.
		int resultCode = m_instance.Call<int>("isGooglePlayServicesAvailable", currentActivity);

		return resultCode == 0;
	}

	private void androidAuthenticated(bool success)
	{
		Debug.LogWarning ("[SOCIAL TEST] authenticated: " + success);
		Debug.LogWarning ("social active state: " + Social.Active.ToString());
		if (Social.localUser != null) {
			Debug.LogWarning ("[SOCIAL TEST] user: " + Social.localUser.id);
		}

		authenticated (success);
	}

	private void authenticated(bool success)
	{
		authenticationDone = true;
		authenticationSuccessful = success;
		Debug.Log("SocialManager: Authentication success: " + success);

		if (success)
		{
			Debug.Log("SocialManager: platformID: " + PlatformID());
			Debug.Log("SocialManager: alias: " + Alias());
			Debug.Log("SocialManager: display name: " + DisplayName());
		}

		// The callback is cleared after use, so a later sign-in result does not call it again
		// unless Authenticate stores a new one.
		if(onComplete != null)
		{
			onComplete(success);
			onComplete = null;
		}
	}

	public string PlatformID()
	{
		if(!authenticationDone)
		{
			Debug.Log("SocialManager: Make sure to call SocialManager.Instance.Authenticate before getting the PlatformID.");
			return string.Empty;
		}
		// After sign-in this returns null rather than empty when no local user exists.
		return Social.localUser != null ? Social.localUser.id : null;
	}

	public string Alias()
	{
		if(!authenticationDone)
		{
			Debug.Log("SocialManager: Make sure to call SocialManager.Instance.Authenticate before getting the Alias.");
			return string.Empty;
		}
		Debug.Log("Trying to return Alias: " + Social.Active.localUser.userName);
		return Social.Active.localUser.userName;
	}

	/// <summary>
	/// Returns the same userName value as Alias.
	/// </summary>
	public string DisplayName()
	{
		if(!authenticationDone)
		{
			Debug.Log("SocialManager: Make sure to call SocialManager.Instance.Authenticate before getting the DisplayName.");
			return string.Empty;
		}
		Debug.Log("Attempting to return display name");
		return Social.Active.localUser.userName;
	}

	public void ReportPVPScore()
	{
		if(!authenticationDone)
		{
			Debug.Log("SocialManager: Make sure to call SocialManager.Instance.Authenticate before calling ReportPVPScore.");
			return;
		}
		// The trophy count is sent as a long with no completion callback.
		Social.ReportScore((long)BlitzHelper.currentUser.pvpTrophies, "LEADERBOARD_ID_PLACEHOLDER", null);
	}


	public void ShowAchievements()
	{
		if(!authenticationDone)
		{
			Debug.Log("SocialManager: Make sure to call SocialManager.Instance.Authenticate before calling ShowAchievements.");
			return;
		}
		Social.ShowAchievementsUI();
	}

	public string GetPlatformString()
	{
		return "GP";
	}
	
}
