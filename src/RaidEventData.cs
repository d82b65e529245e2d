/*
 * Client-side state of a guild's raid event. It holds the teams donated to the event keyed by user
 * ID, the boost, the ranks and the user whose team is next available. An instance is deserialized
 * from server JSON and then merged into the existing one by UpdateFromServer. The merge treats 0
 * and null as "not sent", so a partial response keeps earlier values. OnDeserialized makes
 * m_GuildTeams and m_BoostData non-null, and records whether the boost actually came from the
 * server.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using UnityEngine;

[System.Serializable]
public class RaidEventData
{
    [JsonProperty("eventID")]
    private string m_EventID = string.Empty;

    [JsonProperty("guildTeams")]
    private Dictionary<int, RaidEventUnitData[]> m_GuildTeams = null;

    [JsonProperty("guildBoost")]
    private RaidEventBoostData m_BoostData = null;

    /// <summary>
    /// Starts true and is set in OnDeserialized. UpdateFromServer reads it so that the empty
    /// placeholder boost never replaces real boost data.
    /// </summary>
    [JsonIgnore]
    private bool m_BoostDataReceived = true;

    [JsonProperty("nextAvailableTeamUserID")]
    private int m_NextAvailableTeamUserID = 0;    // Zero sentinel indicates not set

    [JsonProperty("personalRank")]
    private int m_PersonalRank = 0;

    [JsonProperty("guildRank")]
    private int m_GuildRank = 0;

    [JsonProperty("topGuildPoints")]
    private int m_TopGuildPoints = 0;

    [JsonIgnore]
    public string EventID
    {
        get { return m_EventID; }
    }

    [JsonIgnore]
    public RaidEventBoostData BoostData
    {
        get { return m_BoostData; }
    }

    [JsonIgnore]
    public int NextAvailableTeamUserID
    {
        get { return m_NextAvailableTeamUserID; }
    }

    [JsonIgnore]
    public int PersonalRank
    {
        get { return m_PersonalRank; }
    }

    [JsonIgnore]
    public int GuildRank
    {
        get { return m_GuildRank; }
    }

    [JsonIgnore]
    public int TopGuildPoints
    {
        get { return m_TopGuildPoints; }
    }

    /// <summary>
    /// A rank of 0 or less, meaning no rank was received, displays as "-".
    /// </summary>
    [JsonIgnore]
    public string PersonalRankString
    {
        get { return m_PersonalRank > 0 ? m_PersonalRank.ToString() : "-"; }
    }

    [JsonIgnore]
    public string GuildRankString
    {
        get { return m_GuildRank > 0 ? m_GuildRank.ToString() : "-"; }
    }

    [JsonIgnore]
    public string NextAvailableTeamUserName
    {
        get { return GetUserNameFromUserID(m_NextAvailableTeamUserID); }
    }

    /// <summary>
    /// Returns null while m_NextAvailableTeamUserID is 0, unless a team happens to be keyed by 0.
    /// </summary>
    [JsonIgnore]
    public RaidEventUnitData[] NextAvailableTeam
    {
        get { return GetGuildTeam(m_NextAvailableTeamUserID); }
    }

    [JsonIgnore]
    public bool UserTeamExists
    {
        get { return m_GuildTeams.ContainsKey(BlitzHelper.currentUser.ID); }
    }

    /// <summary>
    /// Returns null for a user with no donated team instead of throwing.
    /// </summary>
    public RaidEventUnitData[] GetGuildTeam(int userID)
    {
        RaidEventUnitData[] team = null;
        m_GuildTeams.TryGetValue(userID, out team);
        return team;
    }

    /// <summary>
    /// The dictionary is copied, but the team arrays inside are the same instances.
    /// </summary>
    public Dictionary<int, RaidEventUnitData[]> GetAllGuildTeams()
    {
        return new Dictionary<int, RaidEventUnitData[]>(m_GuildTeams);
    }

    /// <summary>
    /// When the current user has not donated, returns a fresh array sized to the event's
    /// UserDonatedHeroes with every slot null.
    /// </summary>
    public RaidEventUnitData[] GetSelectedUserTeam()
    {
        var team = GetGuildTeam(BlitzHelper.currentUser.ID);
        if (team == null)
        {
            var eventDef = GSStaticData<GSRaidEvent>.ByID(m_EventID);
            team = new RaidEventUnitData[eventDef.UserDonatedHeroes];
        }
        return team;
    }

    /// <summary>
    /// The name is read from the first unit of the team. The result is empty for an unknown user or
    /// an empty team, and also for teams built by UpdateLocalUserTeam, because FromCharacter sets
    /// no user name.
    /// </summary>
    public string GetUserNameFromUserID(int userID)
    {
        RaidEventUnitData[] team = null;
        if (m_GuildTeams.TryGetValue(userID, out team))
        {
            if (team.Length > 0)
            {
                return team[0].UserName;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Reads the avatar from the first unit in the same way, returning 0 when it is unavailable.
    /// </summary>
    public int GetAvatarIDFromUserID(int userID)
    {
        RaidEventUnitData[] team = null;
        if (m_GuildTeams.TryGetValue(userID, out team))
        {
            if (team.Length > 0)
            {
                return team[0].AvatarID;
            }
        }
        return 0;
    }

    /// <summary>
    /// Teams are added or replaced per user and never removed. The integer fields only change when
    /// the incoming value is non-zero, so the server cannot reset a rank back to 0 through this
    /// merge.
    /// </summary>
    public void UpdateFromServer(RaidEventData eventData)
    {
        if (eventData.m_GuildTeams != null)
        {
            foreach (var kvp in eventData.m_GuildTeams)
            {
                if (m_GuildTeams.ContainsKey(kvp.Key))
                {
                    m_GuildTeams[kvp.Key] = kvp.Value;
                }
                else
                {
                    m_GuildTeams.Add(kvp.Key, kvp.Value);
                }
            }
        }

        // m_BoostData is never null after deserialization, so only the flag can tell a real server
        // boost from the placeholder built by GetEmpty.
        if (eventData.m_BoostData != null && eventData.m_BoostDataReceived)
        {
            m_BoostData = eventData.m_BoostData;
        }

        if (eventData.m_NextAvailableTeamUserID != 0)
        {
            m_NextAvailableTeamUserID = eventData.m_NextAvailableTeamUserID;
        }

        if (eventData.m_PersonalRank != 0)
        {
            m_PersonalRank = eventData.m_PersonalRank;
        }

        if (eventData.m_GuildRank != 0)
        {
            m_GuildRank = eventData.m_GuildRank;
        }

        if (eventData.m_TopGuildPoints != 0)
        {
            m_TopGuildPoints = eventData.TopGuildPoints;
        }
    }

    /// <summary>
    /// Replaces the current user's team with one built from their own characters, using array
    /// position as the slot. Each ID in unitIDs must be present in the current user's units.
    /// </summary>
    public void UpdateLocalUserTeam(int[] unitIDs)
    {
        // Used for immediate display in menu if just donated
        int userID = BlitzHelper.currentUser.ID;
        RaidEventUnitData[] units = new RaidEventUnitData[unitIDs.Length];
        for (int i = 0; i < units.Length; ++i)
        {
            Character unitCharacter = BlitzHelper.currentUser.units[unitIDs[i]];
            units[i] = RaidEventUnitData.FromCharacter(unitCharacter, userID, i);
        }
        m_GuildTeams[userID] = units;
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        // M_GuildTeams won't be initialized in the case of the response already existing in the cache
        m_GuildTeams = m_GuildTeams ?? new Dictionary<int, RaidEventUnitData[]>();

        // The flag has to be taken before the placeholder is substituted; afterwards m_BoostData
        // is never null.
        m_BoostDataReceived = m_BoostData != null;
        m_BoostData = m_BoostData ?? RaidEventBoostData.GetEmpty(m_EventID);
    }
}
