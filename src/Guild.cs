/*
 * Holds a client-side copy of the player's guild: a GuildInfo copied from server data, a member
 * list built from it on first lookup, and the static character of the guild titan. Member lookup,
 * removal and rank updates work only on that cached list. Static helpers convert server rank
 * numbers to GuildRank, give a rank's localized upper-case name, and step a rank up or down the
 * ladder from Goblin to GuildLeader.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Guild class used to cache and store player's current Guild.
/// </summary>
public class Guild
{
    public ServerObjects.GuildInfo guildInfo;
    public Dictionary<int, bool> TitansUnlocked;
    /// <summary>
    /// Built on first use by GetGuildMemberByID or filled by SetMembers; null until then.
    /// </summary>
    public List<GuildMember> Members;
    public GSCharacter Titan;

    public void PopulateFromGuildInfo(ServerObjects.GuildInfo info)
    {
        guildInfo = new ServerObjects.GuildInfo();
        guildInfo.guildID = info.guildID;
        guildInfo.numMembers = info.numMembers;
        guildInfo.guildType = info.guildType;
        guildInfo.name = info.name;
        guildInfo.guildTitanID = info.guildTitanID;
        guildInfo.currentTitanDBID = info.currentTitanDBID;
        guildInfo.currentTitanLvl = info.currentTitanLvl;
        guildInfo.currentTitanExp = info.currentTitanExp;
        guildInfo.currentTitanExpAtLastChest = info.currentTitanExpAtLastChest;
        guildInfo.description = info.description;
        guildInfo.minPlayerLevel = info.minPlayerLevel;
        guildInfo.language = info.language;
        guildInfo.flag = info.flag;
        guildInfo.flagColour = info.flagColour;
        guildInfo.titanList = info.titanList;
        // titanList is assigned above before GetHighestTitanLevel runs, because that method reads
        // it from guildInfo; with a list, the guild level is the highest titan level, otherwise it
        // is the server's level.
        if (info.titanList != null)
        {
            guildInfo.level = GetHighestTitanLevel();
        }
        else
        {
            guildInfo.level = info.level;
        }
        guildInfo.guildMembers = info.guildMembers;
        guildInfo.donationBonus = info.donationBonus;


        // Titan is looked up from info's titan ID; RefreshTitanData can replace it with the
        // character of another class ID.
        Titan = GSCharacter.ByClassID(info.guildTitanID);
    }

    public void RefreshTitanData(int id)
    {
        Titan = GSCharacter.ByClassID(id);
    }

    /// <summary>
    /// Returns the highest level among non-null titan entries, never below 1: levels 3 and 7 give
    /// 7, and an empty list gives 1. guildInfo.titanList must not be null.
    /// </summary>
    public int GetHighestTitanLevel()
    {
        int level = 1;
        foreach(var x in guildInfo.titanList.Values)
        {
            if(x != null)
            {
                level = Mathf.Max(level, x.level);
            }
        }

        return level;
    }
    /// <summary>
    /// Returns the guild member from this guild with the given ID. 
    /// Returns null if cannot be found.
    /// </summary>
    ///
    public GuildMember GetGuildMemberByID(int id)
    {
        if (Members == null)
        {
            // Cache memebers if not already done.
            if (guildInfo != null && guildInfo.guildMembers != null)
            {
                SetMembers(guildInfo.guildMembers.ToArray());
            }
        }

        if (Members != null)
        {
            // Returns the first member with that PlayerID, or null.
            GuildMember member = Members.Where(x => x.PlayerID == id).FirstOrDefault();
            return member;
        }
        else
        {
            return null;
        }
    }

    ///<summary>
    ///Removes a guild member from the list
    ///</summary>
    ///
    public void RemoveGuildMemberByID(int id)
    {
        // Only the cached list changes and guildInfo.guildMembers keeps the entry; when the cache
        // is not built yet nothing happens, so a later build in GetGuildMemberByID would include
        // the member again.
        if (Members != null)
        {
            GuildMember member = Members.Where(x => x.PlayerID == id).FirstOrDefault();
            if (member != null)
            {
                Members.Remove(member);
            }

        }
    }

    /// <summary>
    /// Replaces the cache contents with one GuildMember per entry, in entry order, reusing the
    /// existing list object.
    /// </summary>
    public void SetMembers(ServerObjects.GuildMemberEntry[] entries)
    {
        if (Members != null)
        {
            Members.Clear();
        }
        else
        {
            Members = new List<GuildMember>();
        }
        for (int i = 0; i < entries.Length; ++i)
        {
            GuildMember newMember = new GuildMember();
            newMember.Populate(entries[i]);
            Members.Add(newMember);
        }
    }

    /// <summary>
    /// Maps the server's numeric rank to GuildRank: 550 gives KeyMaster, while 100 or any unlisted
    /// value such as 700 gives Goblin.
    /// </summary>
    public static GuildRank GetIntToRank(int rank)
    {
        switch (rank)
        {
            case 1000:
                return GuildRank.GuildLeader;
            case 900:
                return GuildRank.ViceLeader;
            case 800:
                return GuildRank.Officer;
            case 550:
                return GuildRank.KeyMaster;
            case 540:
                return GuildRank.Reaper;
            case 530:
                return GuildRank.Scaleguard;
            case 520:
                return GuildRank.Mercenary;
            case 510:
                return GuildRank.Lancer;
            case 500:
                return GuildRank.Scholar;
            case 100:
                return GuildRank.Goblin;
            default:
                return GuildRank.Goblin;
        }
    }

    /// <summary>
    /// Casts the int straight to GuildRank, so it expects the enum's own values; Goblin and any
    /// value matching no listed member get the Goblin text, so "Invalid" is never returned.
    /// </summary>
    public static string GetRankNameForRank(int rank)
    {
        string returnRank = "Invalid";
        switch ((GuildRank)rank)
        {
            case GuildRank.GuildLeader:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_GuildLeader.ToUpper();
                break;
            case GuildRank.ViceLeader:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_ViceLeader.ToUpper();
                break;
            case GuildRank.Officer:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Officer.ToUpper();
                break;
            case GuildRank.KeyMaster:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_KeyMaster.ToUpper();
                break;
            case GuildRank.Reaper:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Reaper.ToUpper();
                break;
            case GuildRank.Scaleguard:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scaleguard.ToUpper();
                break;
            case GuildRank.Mercenary:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Mercenary.ToUpper();
                break;
            case GuildRank.Lancer:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Lancer.ToUpper();
                break;
            case GuildRank.Scholar:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scholar.ToUpper();
                break;
            default:
                returnRank = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Goblin.ToUpper();
                break;
        }
        return returnRank;
    }

    /// <summary>
    /// Determines the next higher rank for a given GuildRank
    /// </summary>
    /// <param name="currentRank"></param>
    public static GuildRank GetNextHigherRank(GuildRank currentRank)
    {
        // GuildLeader is the top and maps to itself; a value outside the listed members gives
        // Scholar.
        switch (currentRank)
        {
            case GuildRank.Goblin:
                return GuildRank.Scholar;
            case GuildRank.Scholar:
                return GuildRank.Lancer;
            case GuildRank.Lancer:
                return GuildRank.Mercenary;
            case GuildRank.Mercenary:
                return GuildRank.Scaleguard;
            case GuildRank.Scaleguard:
                return GuildRank.Reaper;
            case GuildRank.Reaper:
                return GuildRank.KeyMaster;
            case GuildRank.KeyMaster:
                return GuildRank.Officer;
            case GuildRank.Officer:
                return GuildRank.ViceLeader;
            case GuildRank.ViceLeader:
                return GuildRank.GuildLeader;
            case GuildRank.GuildLeader:
                return GuildRank.GuildLeader;
            default:
                return GuildRank.Scholar;
        }
    }

    /// <summary>
    /// Determines the next lower rank for a given GuildRank
    /// </summary>
    /// <param name="currentRank"></param>
    public static GuildRank GetNextLowerRank(GuildRank currentRank)
    {
        // Goblin is the floor and maps to itself; a value outside the listed members gives
        // Scholar.
        switch (currentRank)
        {
            case GuildRank.Goblin:
                return GuildRank.Goblin;
            case GuildRank.Scholar:
                return GuildRank.Goblin;
            case GuildRank.Lancer:
                return GuildRank.Scholar;
            case GuildRank.Mercenary:
                return GuildRank.Lancer;
            case GuildRank.Scaleguard:
                return GuildRank.Mercenary;
            case GuildRank.Reaper:
                return GuildRank.Scaleguard;
            case GuildRank.KeyMaster:
                return GuildRank.Reaper;
            case GuildRank.Officer:
                return GuildRank.KeyMaster;
            case GuildRank.ViceLeader:
                return GuildRank.Officer;
            case GuildRank.GuildLeader:
                return GuildRank.ViceLeader;
            default:
                return GuildRank.Scholar;
        }
    }

    /// <summary>
    /// Updates the GuildMemberEntry's rank to the provided rank
    /// </summary>
    public void UpdateMemberRank(int id, int rank)
    {
        // rank is a server number converted by GetIntToRank; nothing changes if the cache is not
        // built or no member has that id.
        if (Members != null)
        {
            GuildMember member = Members.Where(x => x.PlayerID == id).FirstOrDefault();

            if (member != null)
            {
                member.MemberRank = GetIntToRank(rank);
            }
        }
    }


}
