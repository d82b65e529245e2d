/*
 * Caches raid event data per event id and broadcasts changes through static events. Each server
 * method sends a message, and its callback reads the result back from the cache rather than from
 * the response. That cache is filled by UpdateCachedDataFromServer. Callers therefore get whatever
 * is stored for that id when the response arrives.
 */
using System.Collections.Generic;
using System;

public class RaidEventManager : Singleton<RaidEventManager>
{
    #region Events
    public static event Action<string> OnEventDataUpdated;
    public static event Action<RaidEventUnitData[]> OnUserTeamUpdated;
    #endregion

    Dictionary<string, RaidEventData> m_EventData;

    /// <summary>
    /// The cache exists from construction, so the getters never see a null dictionary.
    /// </summary>
    RaidEventManager()
    {
        m_EventData = new Dictionary<string, RaidEventData>();
    }

    #region Getters
    /// <summary>
    /// Returns null when the id is not cached.
    /// </summary>
    public RaidEventData GetCachedEventData(string eventID)
    {
        RaidEventData data = null;
        m_EventData.TryGetValue(eventID, out data);

        return data;
    }

    /// <summary>
    /// Returns an empty dictionary when the id is not cached.
    /// </summary>
    public Dictionary<int, RaidEventUnitData[]> GetCachedGuildTeams(string eventID)
    {
        RaidEventData data = null;
        if (m_EventData.TryGetValue(eventID, out data))
        {
            return data.GetAllGuildTeams();
        }

        return new Dictionary<int, RaidEventUnitData[]>();
    }

    /// <summary>
    /// Returns null when the id is not cached.
    /// </summary>
    public RaidEventBoostData GetCachedBoost(string eventID)
    {
        RaidEventData data = null;
        if (m_EventData.TryGetValue(eventID, out data))
        {
            return data.BoostData;
        }

        return null;
    }
    #endregion

    #region Server Requests

    /// <summary>
    /// Gets the event data 
    /// </summary>
    public void GetEventData(string eventID, Action<RaidEventData> callback)
    {
        // The callback runs only when the response and its raidEventData are non-null; otherwise
        // it is never called.
        ServerManager.Instance.SendMSG_GetRaidEventData(eventID, (response) =>
        {
            if(response != null && response.raidEventData != null && callback != null)
            {
                callback(GetCachedEventData(eventID));
            }
        });
    }

    /// <summary>
    /// Gets the guild teams for the given event id
    /// </summary>
    public void GetGuildTeams(string eventID, Action<Dictionary<int, RaidEventUnitData[]>> callback)
    {
        ServerManager.Instance.SendMSG_GetRaidEventTeams(eventID, (response) =>
        {
            if (response != null && response.raidEventData != null && callback != null)
            {
                callback(GetCachedGuildTeams(eventID));
            }
        });
    }

    public void GetBoost(string eventID, Action<RaidEventBoostData> callback)
    {
        ServerManager.Instance.SendMSG_GetRaidEventBoost(eventID, (response) =>
        {
            if (response != null && response.raidEventData != null && callback != null)
            {
                callback(GetCachedBoost(eventID));
            }
        });
    }

    public void UseBoostItem(string eventID, int itemID, Action<RaidEventBoostData> callback)
    {
        // The callback here runs for any response, including null, and receives null if the event
        // is not cached.
        ServerManager.Instance.SendMSG_UseRaidEventBoostItem(eventID, itemID, (response) =>
        {
            if (callback != null)
            {
                callback(GetCachedBoost(eventID));
            }
        });
    }

    public void UpdateUserTeam(string eventID, int[] unitIDs, Action callback)
    {
        // Listeners receive the cached selected team before the caller's callback runs.
        ServerManager.Instance.SendMSG_UpdateRaidEventTeam(eventID, unitIDs, (response) =>
        {
            RaidEventData cachedData = GetCachedEventData(eventID);
            if (response != null && response.raidEventData != null && cachedData != null && OnUserTeamUpdated != null)
            {
                // Fires only when the response succeeded and the event is cached.
                OnUserTeamUpdated(cachedData.GetSelectedUserTeam());
            }

            if (response != null && response.raidEventData != null && callback != null)
            {
                callback();
            }
        });
    }
    #endregion

    /// <summary>
    /// Takes the given data and updates the data we already have
    /// </summary>
    public void UpdateCachedDataFromServer(Dictionary<string, RaidEventData> eventData)
    {
        // A new id stores the given object. A known id is updated in place through
        // UpdateFromServer, so the cached instance stays the same object. OnEventDataUpdated fires
        // once for each id in the input.
        foreach(var data in eventData)
        {
            if(!m_EventData.ContainsKey(data.Key))
            {
                m_EventData.Add(data.Key, data.Value);
            }
            else
            {
                m_EventData[data.Key].UpdateFromServer(data.Value);
            }

            if (OnEventDataUpdated != null)
            {
                OnEventDataUpdated(data.Key);
            }
        }
    }
}
