/*
 * Holds one brawl as read from JSON: its tier, time window and member list. Season and week are
 * not part of the brawl data; they are read through parentResponse, which must be linked after
 * deserializing, and give null and 0 until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

[Serializable]
public class Brawl
{
    public int tier; // Tier of user in this brawl
    public long start; // unix timestamp for when this brawl started
    public long end; // unix timestamp for when the brawl will end
    public List<BrawlUser> users;

	[JsonIgnore]
	public ServerObjects.ServerObj_Response parentResponse;

    [JsonIgnore]
    public BrawlSeason season
    {
        get { return parentResponse != null ? parentResponse.season : null; }
    }

    [JsonIgnore]
    public int week
    {
        get { return parentResponse != null ? parentResponse.week : 0; }
    }

    [JsonIgnore]
    public long secondsUntilEnd
    {
        // Clamped so that a brawl already past its end reports 0 rather than a negative count.
        get { return Math.Max(0, end - DBTimeHelper.GetCurrentDBTimestamp()); }
    }

    public BrawlUser UserByID(int userID)
    {
        if (users == null)
        {
            Debug.LogError("Brawl.UserByID: Users list is null.");
            return null;
        }

        for (int i = 0; i < users.Count; ++i)
        {
            BrawlUser user = users[i];

            if (user != null && user.userID == userID)
            {
                return user;
            }
        }

        return null;
    }
}
