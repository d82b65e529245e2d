using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's analytics: each call becomes a TrackingEvent with the call's values, stamped with the
/// session, the game's version, the area of the game and the common attributes (Analytics), and is
/// recorded in events. The analytics server that the endpoints name is only kept (url); nothing is
/// sent. The calls of the battles, side quests and guild gifts are in AnalyticsManager.Game.cs.
/// </summary>
public partial class AnalyticsManager : Singleton<AnalyticsManager>
{
	/// <summary>
	/// Where the player is ("village", "battle"...), written by the game and sent with each event.
	/// </summary>
	public string area = string.Empty;

	private readonly List<TrackingEvent> m_Events = new List<TrackingEvent>();
	private readonly string m_SessionID = Guid.NewGuid().ToString("N");
	private string m_Url = string.Empty;

	/// <summary>
	/// The events recorded so far, oldest first.
	/// </summary>
	public IList<TrackingEvent> events
	{
		get { return m_Events; }
	}

	/// <summary>
	/// The analytics server from the endpoints file.
	/// </summary>
	public string url
	{
		get { return m_Url; }
	}

	public void SetUrl(string url)
	{
		m_Url = url ?? string.Empty;
	}

	/// <summary>
	/// Records an event; one that is not valid (an event without a name) is dropped with a warning.
	/// </summary>
	public void AddEvent(TrackingEvent trackingEvent)
	{
		if (trackingEvent == null || !trackingEvent.Validate())
		{
			Debug.LogWarning("AnalyticsManager: an event without a name is not recorded");
			return;
		}
		trackingEvent.SetSession(m_SessionID, BlitzHelper.internalVersion);
		foreach (KeyValuePair<string, string> attribute in Analytics.Instance.commonAttributes)
		{
			trackingEvent.Attr[attribute.Key] = attribute.Value;
		}
		trackingEvent.Attr["area"] = area;
		if (BlitzHelper.currentUser != null)
		{
			trackingEvent.Attr["userID"] = BlitzHelper.currentUser.ID;
		}
		m_Events.Add(trackingEvent);
		Debug.Log("AnalyticsManager: " + trackingEvent.EventName);
	}

	private void Add(string eventName, params object[] payload)
	{
		AddEvent(new TrackingEvent(eventName, payload));
	}

	/// <summary>
	/// The endpoints the game starts with: the file's URL and what it named.
	/// </summary>
	public void DoEndpoints(string endpointsUrl, string assetBundleAddress, string serverAddress, string jsonAddress, string environment)
	{
		Add("endpoints", "url", endpointsUrl, "assetbundle", assetBundleAddress, "game_server", serverAddress, "json", jsonAddress, "environment", environment);
	}

	/// <summary>
	/// A loading screen was shown for that many seconds.
	/// </summary>
	public void LoadScreen(float seconds, bool firstLoad)
	{
		Add("load_screen", "seconds", seconds, "first_load", firstLoad);
	}

	public void DoTutorialStep(string step, int stepNumber)
	{
		Add("tutorial_step", "step", step, "step_number", stepNumber);
	}

	public void DoTutorialWave(int battleID, int wave)
	{
		Add("tutorial_wave", "battle_id", battleID, "wave", wave);
	}

	/// <summary>
	/// The player joined a guild, on his own request or by accepting an invitation.
	/// </summary>
	public void GuildJoined(bool byRequest)
	{
		Add("guild_joined", "by_request", byRequest);
	}

	public void GuildLeft()
	{
		Add("guild_left");
	}

	/// <summary>
	/// A member's rank was changed (to 0 when he was removed).
	/// </summary>
	public void GuildManagement(int playerID, int previousRank, int newRank)
	{
		Add("guild_management", "player_id", playerID, "previous_rank", previousRank, "new_rank", newRank);
	}

	public override void Reset()
	{
		m_Events.Clear();
		base.Reset();
	}
}
