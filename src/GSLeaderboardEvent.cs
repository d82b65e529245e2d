/*
 * Leaderboard event definition with point texts, images, hide flags and a reward chest skin. The
 * display helpers fetch this event's rewards by id, and additionally by type for personal and
 * guild rewards. On every read they sort those rewards by startRank into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Newtonsoft.Json;

[Serializable]
public class GSLeaderboardEvent : GSEvent<GSLeaderboardEvent> 
{
    public int itemId;
    public string personalPointsText;
    public string sharedPointsText;
    public string pointsImage;
    public string pointsTooltip;
	public int hidePersonal;
	public int hideGuild;
	public RewardSequenceScreen.Skintype rewardChestSkin;

    #region display helpers

    /// <summary>
    /// JsonIgnore keeps these computed lists out of serialization and deserialization.
    /// </summary>
    [JsonIgnore]
    public List<GSLeaderboardEventReward> personalRewards
    {
        get
        {
            // A missing personal reward set gives an empty list instead of null. The stable
            // OrderBy keeps the source order for equal startRank values.
            return (GSLeaderboardEventReward.ByEventIdAndType(id, "personal") ?? Enumerable.Empty<GSLeaderboardEventReward>()).OrderBy(x => x.startRank).ToList();
        }
    }
    [JsonIgnore]
    public List<GSLeaderboardEventReward> guildRewards
    {
        get
        {
            return (GSLeaderboardEventReward.ByEventIdAndType(id, "guild") ?? Enumerable.Empty<GSLeaderboardEventReward>()).OrderBy(x => x.startRank).ToList();
        }
    }
    [JsonIgnore]
    public List<GSLeaderboardEventReward> rewards
    {
        get
        {
            // Rewards of every type for this event are merged into one list sorted by startRank.
            return GSLeaderboardEventReward.ByEventId(id).OrderBy(x => x.startRank).ToList();
        }
    }
    #endregion
}
