/*
 * Plain data objects for server data: leaderboard rows for users and guilds, event progress lists,
 * mail and news entries. Values live in public fields. The user row flattens its nested guild info
 * through two read-only properties.
 */
using System;
using System.Collections.Generic;
using DB;
using Newtonsoft.Json;

namespace ServerObjects
{
    [Serializable]
	public class LeaderboardUser
	{
        public int userID;
        public string username;
        public int level;
        public int rank;
        public int rankDelta;
        public int index;
        public int avatarID;
        public int points;

        /// <summary>
        /// Null when the row carries no guild; the two properties below then fall back to 0 and an
        /// empty string.
        /// </summary>
        public GuildInfo guild_info;

        // Json Ignore so it wont be deserialized from server response anymore.
        [JsonIgnore]
        public int guildFlagID
        {
            get { return guild_info != null ? guild_info.guildFlag : 0; }
        }

        [JsonIgnore]
        public string guildName
        {
            get { return guild_info != null ? guild_info.guildName : string.Empty; }
        }

        /// <summary>
        /// Nested guild summary. Only guildFlag and guildName are surfaced on the row, while
        /// guildId and guildFlagColor must be read from guild_info directly.
        /// </summary>
        public class GuildInfo
        {
            public int guildId;
            public string guildName;
            public int guildFlag;
            public int guildFlagColor;
        }
    }

    [Serializable]
    public class LeaderboardGuild
    {
        public int guildID;
        public int rank;
        public int rankDelta;
        public int index;
        public int trophies;
        public string name;
        public int flag;
        public int level;
        public int titanID;
        public int points;
    }

    [Serializable]
    public class EventProgress
    {
        /// <summary>
        /// One list per event kind; any of them stays null if never assigned.
        /// </summary>
        public List<ChallengeEventProgress> challengeEventProgress;
        public List<StoreEventProgress> storeEventProgress;
        public List<InvasionEventProgress> invasionEventProgress;
    }

    [Serializable]
    public class MailEx
    {
        public int mailID;
        public string subject;
        public string body;
        public int itemID;
        public int itemQty;
        public int crowns;
        public int coins;
        public int trophies;
        public int exp;
    }

    [Serializable]
    public class News
    {
        public string id;
        public string newsType;
        public long newsEnableTime;
        public int newsPriority;
        public bool isRead;
        public long startTime;
        public long endTime;
        public string title;
        public string subtitle;
        public string mainImage;
        public string mainText;
        public string moreInfoImage;
        public string moreInfoText;
        public string newsTitleColor;
        public string newsSubtitleColor;
        public string heroID;
        public string EventScheduleID;
        public int shopItemID;
        /// <summary>
        /// Three numbered pack item ids plus a main one, all kept as strings, while shopItemID is
        /// an int.
        /// </summary>
        public string shopPackItemID0;
        public string shopPackItemID1;
        public string shopPackItemID2;
        public string shopPackItemMain;
    }
}
