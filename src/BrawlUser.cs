/*
 * One brawl participant as read from JSON; level is not stored but looked up from exp in the
 * account level table.
 */
using System;

using Newtonsoft.Json;

[Serializable]
public class BrawlUser
{
    public int userID;

    public string username;
    public string guildname = string.Empty;
    public int guildFlag = -1;

    public int exp;
    public int trophies;
    public int rank;
    public int avatarId;

    [JsonIgnore]
    public int level
    {
        get { return DB.AccountLevelDB.GetAccountLevel(exp); }
    }
}
