/*
 * Turns a server response into a player profile object, and defines the plain field classes that
 * server replies are carried in. The PlayerProfile constructor copies the found flag, favorite
 * hero IDs and stats from the response. It then rebuilds a pet map and a hero map, and every
 * getter afterwards reads from those copies. The pet map is static, so building any profile
 * replaces what GetPets returns for all instances. Hero entries combine server hero records with
 * game-side class data. The award and ranking classes map private fields to JSON names through
 * Newtonsoft attributes.
 */
using I2.Loc;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace ServerObjects
{
    /// <summary>
    /// Holds one profile snapshot and makes no server calls of its own, so the Edit methods change
    /// only this in-memory copy.
    /// </summary>
    public class PlayerProfile
    {
        /// <summary>
        /// Comes from the constructor argument, not from the response.
        /// </summary>
        private int m_PlayerID;
        /// <summary>
        /// Copied from the response's found flag; the constructor still builds heroes and pets when
        /// it is false.
        /// </summary>
        private bool m_Found;

        /// <summary>
        /// Keys into m_Heroes in display order; a null or empty array switches GetFavoriteHeroes to
        /// its power-sorted fallback.
        /// </summary>
        private int[] m_FavoriteHeroes;
        /// <summary>
        /// Keyed by the keys of the response's heroes map, but holds only heroes whose class ID
        /// resolved to game data, so it can be smaller than that map.
        /// </summary>
        private Dictionary<int, Character> m_Heroes;
        /// <summary>
        /// Source for most getters, which read it without a null check, so the response must carry
        /// stats before any of them is called.
        /// </summary>
        private profileStatsObj m_Stats;

        /// <summary>
        /// Shared by all profiles: null until the first profile is constructed, then replaced
        /// wholesale by each later one.
        /// </summary>
        private static Dictionary<int, Pet> s_Pets;

        /// <summary>
        /// The response's heroes map must be non-null, because SetHeroes sizes and iterates it;
        /// pets, favorites and stats may be null at this point.
        /// </summary>
        public PlayerProfile(ServerObj_Response serverResponse, int playerID)
        {
            m_PlayerID = playerID;

            m_Found = serverResponse.found;
            m_FavoriteHeroes = serverResponse.favouriteHeroes;
            m_Stats = serverResponse.stats;

            // Pets go into the static map, so this call also changes what GetPets returns for
            // every profile built earlier.
            SetPets(serverResponse);
            SetHeroes(serverResponse);
        }

        private static void SetPets(ServerObj_Response serverResponse)
        {
            // A fresh map is created before the null check, so a response without pets leaves
            // GetPets empty rather than still showing an earlier profile's pets.
            s_Pets = new Dictionary<int, Pet>();
            if (serverResponse.pets != null)
            {
                foreach (var kvp in serverResponse.pets)
                {
                    // The keys come from a dictionary and are therefore unique, so Add cannot meet
                    // a duplicate here; each value is converted through Pet.FromServer.
                    s_Pets.Add(kvp.Key, Pet.FromServer(kvp.Value));
                }
            }
        }

        /// <summary>
        /// Runs lazily: the null check and the read of s_Pets happen on the first MoveNext, not at
        /// call time, so a profile constructed between the call and the enumeration changes what is
        /// yielded.
        /// </summary>
        public static IEnumerable<Pet> GetPets()
        {
            // Covers enumeration before any profile has been built.
            if (s_Pets == null) yield break;

            foreach (var kvp in s_Pets)
            {
                yield return kvp.Value;
            }
        }

        public int GetPlayerID()
        {
            return m_PlayerID;
        }

        public bool IsFound()
        {
            return m_Found;
        }

        /// <summary>
        /// Counts only the heroes whose class resolved in SetHeroes, not every hero the server
        /// sent.
        /// </summary>
        public int GetTotalHeroesCount()
        {
            return m_Heroes.Count;
        }

        /// <summary>
        /// Returns the raw length of the favorite ID array, which can differ from what
        /// GetFavoriteHeroes yields: IDs absent from the hero map are skipped there, and an empty
        /// array yields up to four fallback heroes instead of none.
        /// </summary>
        public int GetFavoriteHeroesCount()
        {
            return m_FavoriteHeroes.Length;
        }

        /// <summary>
        /// Order follows the dictionary's enumeration, which Dictionary does not guarantee to match
        /// insertion order or any sort.
        /// </summary>
        public IEnumerable<Character> GetAllHeroes()
        {
            foreach (var kvp in m_Heroes)
            {
                yield return kvp.Value;
            }
        }

        /// <summary>
        /// For example, favorites [7, 3, 9] where 3 is not in the hero map yield heroes 7 then 9.
        /// With no favorites and six heroes of power 500, 900, 300, 700, 800 and 100, the fallback
        /// yields 900, 800, 700 and 500.
        /// </summary>
        public IEnumerable<Character> GetFavoriteHeroes()
        {
            if (m_FavoriteHeroes != null && m_FavoriteHeroes.Length > 0)
            {
                foreach (int id in m_FavoriteHeroes)
                {
                    // Favorite IDs the hero map lacks, such as heroes whose class did not resolve,
                    // are skipped without a placeholder.
                    if (m_Heroes.ContainsKey(id))
                    {
                        yield return m_Heroes[id];
                    }
                }
            }
            else
            {
                // Copies the values into a list so sorting leaves the dictionary untouched.
                List<Character> heroes = new List<Character>(m_Heroes.Values);
                heroes.Sort(delegate (Character x, Character y)
                {
                    // Comparing y against x sorts from highest to lowest power; List.Sort is
                    // unstable, so heroes with equal power may come in any order.
                    return y.displayPower.CompareTo(x.displayPower);
                });
                // Caps the fallback at four while allowing fewer, so two heroes yield two and an
                // empty map yields nothing.
                int count = Mathf.Min(4, heroes.Count);
                for (int i = 0; i < count; i++)
                {
                    yield return heroes[i];
                }
            }
        }

        /// <summary>
        /// Returns a new list on each call, newest award first, and an empty list when stats or the
        /// award array are missing, so callers never get null and may modify the result.
        /// </summary>
        public List<LifetimeAward> GetSortedLifetimeAwards()
        {
            if (m_Stats != null && m_Stats.lifetimeAwards != null)
            {
                List<LifetimeAward> awards = new List<LifetimeAward>(m_Stats.lifetimeAwards);
                awards.Sort(delegate (LifetimeAward x, LifetimeAward y)
                {
                    // The reversed comparison of the converted DateTime values puts the latest
                    // timestamp first; equal timestamps keep no fixed order because the sort is
                    // unstable.
                    return y.Timestamp.CompareTo(x.Timestamp);
                });
                return awards;
            }

            return new List<LifetimeAward>();
        }

        /// <summary>
        /// A null or empty name falls back to the localized unknown-user text; any other name,
        /// including one set through EditUserName, passes through GameUtil.DecodeNonAsciiString on
        /// every read.
        /// </summary>
        public string GetUserName()
        {
            if (!string.IsNullOrEmpty(m_Stats.name))
            {
                return GameUtil.DecodeNonAsciiString(m_Stats.name);
            }
            return ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
        }

        public int GetUserLevel()
        {
            return m_Stats.level;
        }

        public int GetCurrentTrophies()
        {
            return m_Stats.trophies;
        }

        /// <summary>
        /// Never lower than current trophies: with a stored highest of 1200 and a current count of
        /// 1350, it returns 1350.
        /// </summary>
        public int GetHighestTrophies()
        {
            return Mathf.Max(m_Stats.highestTrophies, m_Stats.trophies);
        }

        public int GetGuildID()
        {
            return m_Stats.guildId;
        }

        public string GetGuildName()
        {
            return m_Stats.guildName;
        }

        public int GetGuildFlag()
        {
            return m_Stats.guildFlag;
        }

        public int GetGuildFlagColor()
        {
            return m_Stats.guildFlagColor;
        }

        public int GetTotalGuildDonations()
        {
            return m_Stats.guildTotalDonations;
        }

        public int GetFarthestBattleZone()
        {
            return m_Stats.farthestBattleZoneID;
        }

        public bool IsOnline()
        {
            return m_Stats.isOnline;
        }

        public int GetPvpWins()
        {
            return m_Stats.pvpWins;
        }

        public int GetPvpLosses()
        {
            return m_Stats.pvpLosses;
        }

        public int GetHighestBrawlRank()
        {
            return m_Stats.highestBrawlRank;
        }

        public int GetCurrentPvpTier()
        {
            return m_Stats.pvpTier;
        }

        public int GetStrongestHeroClassID()
        {
            return m_Stats.strongestHeroClassID;
        }

        /// <summary>
        /// Prefers the local hero's localized names, looked up with the stats' strongest-hero unit
        /// ID as the key into the hero map. When that key is absent, it localizes the name string
        /// the server sent.
        /// </summary>
        public string GetStrongestHeroName()
        {
            Character strongestHero;
            if (m_Heroes.TryGetValue(m_Stats.strongestHeroUnitID, out strongestHero))
            {
                // A char between two strings concatenates as a single space: display name, space,
                // name.
                return strongestHero.localizedDisplayName + ' ' + strongestHero.localizedName;
            }
            return LocUtil.Localize(m_Stats.strongestHeroName);
        }

        public int GetStrongestHeroXP()
        {
            return m_Stats.strongestHeroExp;
        }

        public int GetAvatarClassID()
        {
            return m_Stats.avatarClassID;
        }

        /// <summary>
        /// Changes only this profile's cached stats; later GetUserName calls decode and return the
        /// new value, and an empty value makes them return the unknown-user text.
        /// </summary>
        public void EditUserName(string newUserName)
        {
            m_Stats.name = newUserName;
        }

        /// <summary>
        /// Changes only the cached stats, so GetAvatarClassID reflects the new value right away.
        /// </summary>
        public void EditAvatarID(int newAvatarID)
        {
            m_Stats.avatarClassID = newAvatarID;
        }

        /// <summary>
        /// Builds each Character from game-side class data plus the server's exp, rank and unit ID,
        /// and keys it by the response's key for that hero.
        /// </summary>
        private void SetHeroes(ServerObj_Response serverResponse)
        {
            // Presized to the server count; the final count is lower when some classes do not
            // resolve.
            m_Heroes = new Dictionary<int, Character>(serverResponse.heroes.Count);
            foreach (var kvp in serverResponse.heroes)
            {
                profileHeroObj data = kvp.Value;
                GSCharacter gsCharacter = GSCharacter.ByClassID(data.classID);
                // Heroes whose class ID has no game data are dropped rather than added as
                // placeholders.
                if (gsCharacter != null)
                {
                    Character character = Character.FromCharacter(gsCharacter, data.exp, data.rank, data.unitID);
                    // Every profile hero gets the same multiplier, read again from the game
                    // property of that name for each hero built.
                    character.multiplier = GSProperties.ByIdAsFloat("pvp opponent power multiplier");
                    // Server keys replace the character's own only when present, so a missing
                    // field keeps whatever FromCharacter set.
                    if (data.unitKeys != null)
                    {
                        character.unitKeys = data.unitKeys;
                    }
                    m_Heroes.Add(kvp.Key, character);
                }
            }
        }
    } // PlayerProfile

    /// <summary>
    /// A single flat shape shared by many server replies; each reply fills the fields it concerns,
    /// and the rest keep their defaults. PlayerProfile reads found, favouriteHeroes, heroes, stats
    /// and pets.
    /// </summary>
    public class ServerObj_Response
    {
        #region Fields
        public bool success;
        public Dictionary<int, long> cur;
        public Dictionary<int, long> currency;
        public keyObj[] keysAdded;
        public itemsAddedObj[] itemsAdded;
        public Dictionary<int, unitDataObj> unitsAdded;
        public int[] unitsRemoved;
        public unitDataObj unitData;
        public unitexpResponseObj[] unitExp;
        /// <summary>
        /// The -1 initializers here and below stay in place when a reply leaves the value unset, so
        /// -1 means nothing overwrote it.
        /// </summary>
        public float stamina = -1f;
        public long staminaTimestamp = -1;
        public float quickLootStamina = -1f;
        public long quickLootStaminaTimestamp = -1;
        public long currentTime = -1;
        public currAddedObj[] curAdded;
        public itemsRemovedObj[] removedItems;
        public unitKeyAddObj[] unitKeysAdded;
        public Pet[] petAdded;
        public PetRemovedObj[] petsRemoved;
        public Pet petUpgraded;
        public PetUnequippedObj[] petsUnequipped;
        public Pet petEquipped;
        public pvpOppData[] oppData;
        public pvpOppData[] oppDataRaid;
        public int[] userExpAdded;
        public int battleID;
        public int pvpID;
        public int numTrophies;
        public int pvpDayKills;
        public long pvpChestResetTS;
        public itemsAddedObj chestItemAdded;
        public bool loggedOut;
        public string error;
        public int errorCode;
        public Mail[] mail;
        public MailEx[] mails;
        public News[] news;
        public ActiveQuest[] activeQuests;
        public DB.PvpDB.Tournament tournament;
        public DB.PvpDB.BattleLog[] PVPLogs;
        public DailyShopHero dailyShopHero;
        public DailyHeroPiece dailyHeroPieces;
        public DailyHeroPieceNew[] dailyHeroPiecesNew;
        public System.Collections.Generic.List<LeaderboardUserDataFull> leaderboardUsers;
        public DB.PvpDB.Tournament prevTournament;
        public ResetTimerManager.ResetTime[] resetTimers;
        /// <summary>
        /// Same -1 default as the stamina fields; it remains unless something sets the value.
        /// </summary>
        public int shouldConsumeIAP = -1;
        public int shouldDOIAPAnalytics = -1;
        public string dailyRewardJson;
        public string debugString;
        public AccountConflictObj accountConflicts;
        public string battleOverKey;
        public Brawl brawl;
        public Brawl endedBrawl;
        public BrawlSeason season;
        public List<BrawlUser> leaderboardBigBrawlUsers;
        public int week;
        public bool hasEndedBrawl;
        public Dictionary<int, string> weekHeroRewardIDs;
        public int week_interval_secs;
        public EventData eventData;
        public int refreshCount;
        public List<UserSideQuest> sideQuests;
        public long sideQuestLastRefresh;
        public long pushTime;
        public string msgID;
        public string rawJson;
        public bountyAddedObj[] bountyEvents;
        public Dictionary<string, gachaObj> gachaItems;
        public gachaAddedObj gacha;
        public GuildInfo guildInfo;
        public int joinedGuildID;
        public GuildActivityLog[] guildActivityLog;
        public DeveloperMessages[] developerMessages;
        public JoinRequest[] joinRequests;
        public GuildMemberEntry[] guildMembers;
        public string[] msgs;

        // Profile
        public bool found;
        public int[] favouriteHeroes;
        /// <summary>
        /// Raw hero records; PlayerProfile turns them into Character objects under the same keys.
        /// </summary>
        public Dictionary<int, profileHeroObj> heroes;
        public profileStatsObj stats;
        /// <summary>
        /// Copied by PlayerProfile into its static pet map, each value converted through
        /// Pet.FromServer.
        /// </summary>
        public Dictionary<int, Pet> pets;

        // Guild List
        public GuildInfo[] guildList;

        // Transfer guild leader rights
        public bool leadershipTransferAvailable;
        public bool transfered;

        // Guild Rank Change
        public List<UserRankUpdate> updatedUsers;

        public DonationData donationData;

        public GuildUnopenedChest[] unopenedChests;

        public int guildID;

        // Guild Member Contribution Leaderboard
        public int totalDays;
        public int totalLimitSecs;

        // User Accound ID conflict checker
        public bool conflict;
        public FbUser existingUser;
        public int conflictType;

        public int pvpTier;
        public Dictionary<string, invasion> invasion;

        // Dungeons
        public DungeonInfo dungeonInfo;

        // Equip Gems
        public int equips;

        public int lootTokensAdded;

        public int remainingSecsUntilNextDay;

        // Tournament Event
        public TournamentEventData tournamentEvent;

        // Event Leaderboard
        public List<LeaderboardUser> users;
        public List<LeaderboardGuild> guilds;
        public int user_rank;
        public int user_points;
        public int guild_rank;
        public int guild_points;

        //Tiered Gacha Event
        public List<int> positions;
        public int num_completed;


        //Multi Steal
        public Dictionary<int, int> stealTokenCounts;
        public bool stealTokenResult;
        public int unitID;

        // Dungeon multi XP
        public Dictionary<int, float> xpMultipliersApplied;

        public bool event_reset;

        public List<GuildGift> gGifts;

        public EventProgress eventProgress;

        public LeaderboardRanking userRanking;
        public LeaderboardRanking guildRanking;

        public LeaderboardRanking rank_info;

        public ProgressionEventProgress progressionEventProgress;
        public Dictionary<string, ProgressionEventProgress> allProgressionEventProgress;
        public Dictionary<string, GSSchedule> personalEventSchedule;

        public BonusRewards bonusRewards;

        public Dictionary<string, RaidEventData> raidEventData;

        #endregion
    }

    /// <summary>
    /// Newtonsoft maps the JSON names currencies and items onto these fields; both dictionaries map
    /// int to int.
    /// </summary>
    public class BonusRewards
    {
        [JsonProperty("currencies")]
        public Dictionary<int, int> m_Currencies;

        [JsonProperty("items")]
        public Dictionary<int, int> m_Items;
    }

    /// <summary>
    /// The fields are private but carry JsonProperty, which lets Newtonsoft fill them. Other code
    /// can only read them through the properties and set Collected.
    /// </summary>
    public class LeaderboardRanking
    {
        [JsonProperty("points")]
        private int m_Points;

        [JsonProperty("rank")]
        private int m_Rank;

        [JsonProperty("isRanked")]
        private bool m_IsRanked;

        [JsonProperty("collected")]
        private bool m_Collected;

        public int Points
        {
            get
            {
                return m_Points;
            }
        }

        public int Rank
        {
            get
            {
                return m_Rank;
            }
        }

        public bool IsRanked
        {
            get
            {
                return m_IsRanked;
            }
        }

        public bool Collected
        {
            get
            {
                return m_Collected;
            }
        }

        /// <summary>
        /// One-way and local: nothing here clears the flag or sends it to the server.
        /// </summary>
        public void SetCollected()
        {
            m_Collected = true;
        }
    }

    public class TieredGachaProgress
    {
        public int num_completed;
        /// <summary>
        /// Initialized so an instance never starts out with a null list.
        /// </summary>
        public List<int> positions = new List<int>();
    }

    public class invasion
    {
        public string event_id;
        public long time_remaining;
        public long time_elapsed;
        public int min_level;
        public int max_level;
        public Dictionary<string, InvasionPhase> phases;
    }

    public class GuildGift
    {
        public string giftId;
        public string giverName;
        public int guildGiftId;
    }

    public class InvasionPhase
    {
        public List<string> enemies;
        public int battle_id;
        public string battle_name;
        public int wave;
        public int max_difficulty;
        public string ally_id;
        public InvasionStoryPoint story;
        public bool[] battleDifficulties;
    }

    public class InvasionStoryPoint
    {
        public int startId;
        public int endId;
    }

    public class FbUser
    {
        public int id;
        public string password;
        public string username;
        public int level;
    }

    public class gachaObj
    {
        public int quantity;
        public string listItemID = Core.Str.EMPTY;
    }

    public class gachaAddedObj
    {
        public int gachaItemsLeft;
        public string gachaBoxID = Core.Str.EMPTY;
        public string gachaItemListID = Core.Str.EMPTY;
    }

    public class bountyAddedObj
    {
        public Dictionary<string, int> goals;
        public string event_id = Core.Str.EMPTY;
        public int worldKills;
    }

    public class itemsAddedObj
    {
        public int itemID;
        public int quantity;

        /// <summary>
        /// The only constructor, so code creating one must supply both values.
        /// </summary>
        public itemsAddedObj(int itemID, int quantity)
        {
            this.itemID = itemID;
            this.quantity = quantity;
        }
    }

    public class keyObj
    {
        public int keyID;
        public int quantity;
    }

    public class itemsRemovedObj
    {
        public int itemID;
        public int quantity;
    }

    public class unitDataObj
    {
        public int unitID;
        public int classID;
        public int exp;
        public int rank;
        public string name;
        public Dictionary<int, int> unitKeys;
    }

    public class unitexpResponseObj
    {
        public int unitID;
        public int exp;
        public int level;
    }

    public class currAddedObj
    {
        public int amount;
        public int currencyType;

        public currAddedObj(int iAmount, int iCurrencyType)
        {
            this.amount = iAmount;
            this.currencyType = iCurrencyType;
        }
    }

    public class AccountConflictObj
    {
        public int userID;
        public int level;
        public string platform;
        public string platformID;
        public string username;
        public string password;
    }

    public class unitKeyAddObj
    {
        public int keyID;
        public int quantity;
        public int unitID;
    }

    public class UnitExp
    {
        public int id;
        public int exp;
    }

    public class FriendshipObj
    {
        public int classID1;
        public int classID2;
        public int exp;
    }

    public class UnitSurviveObj
    {
        public int classID;
        public bool survived;
    }

    public class PetAddedObj
    {
        public int petID;
        public int typeID;
        public int petAttribID;
    }

    public class PetRemovedObj
    {
        public int petID;
        public int unitID;
        public int sellValue;
    }

    public class PetUpgradedObj
    {
        public int petID;
        public int petAttribID;
        public int stars;
    }

    public class PetUnequippedObj
    {
        public int petID;
        public int unitID;
        public int cost;
    }

    public class PetEquipped
    {
        public int petID;
        public int unitID;
    }

    public class pvpOppData
    {
        public int userID;
        public int level;
        public int[] keys;
        public int[] items;
        public Dictionary<int, pvpUnitObj> units;
        public int[] pvpDefenders;
        public int numTrophies;
        public string username;
        public List<Pet> pets;
        public int avatarClassID;
        public pvpGuildTitanInfo guildCurrentTitanInfo;
        public int guildID;
        public string guildName;
        /// <summary>
        /// Defaults to -1 rather than 0, and keeps -1 when nothing sets it.
        /// </summary>
        public int guildFlag = -1;
    }

    public class pvpGuildTitanInfo
    {
        public int titanID;
        public int level;
    }

    public class pvpUnitObj
    {
        public int unitID;
        public int classID;
        public int level;
        public int rank;
        public int exp;
        public Dictionary<int, int> unitKeys;
        public string name;

        public pvpUnitObj(int unitID, int classID, int level, int rank, int exp, Dictionary<int, int> unitKeys)
        {
            this.unitID = unitID;
            this.classID = classID;
            this.level = level;
            this.rank = rank;
            this.exp = exp;
            this.unitKeys = unitKeys;
        }
    }

    public class profileHeroObj
    {
        public int unitID;
        public int classID;
        public string name = string.Empty;
        public int rank;
        public int exp;
        public Dictionary<int, int> unitKeys;
    }

    /// <summary>
    /// Strings default to empty rather than null, and GetUserName's empty check routes an empty
    /// name to the unknown-user text; lifetimeAwards has no default and may be null.
    /// </summary>
    public class profileStatsObj
    {
        public int trophies;
        public int level;
        public int guildId;
        public int guildFlag;
        public int guildFlagColor;
        public string name = string.Empty;
        public string guildName = string.Empty;
        public int avatarClassID;
        public int guildTotalDonations;
        public int highestTrophies;
        public int farthestBattleZoneID;
        public bool isOnline;
        public int pvpWins;
        public int pvpLosses;
        public int highestBrawlRank;
        public int pvpTier;
        /// <summary>
        /// PlayerProfile uses this as a key into its hero map, with strongestHeroName as the
        /// fallback text when that lookup fails.
        /// </summary>
        public int strongestHeroUnitID;
        public int strongestHeroClassID;
        public string strongestHeroName = string.Empty;
        public int strongestHeroExp;

        public LifetimeAward[] lifetimeAwards;
    }

    /// <summary>
    /// Private fields are filled by Newtonsoft through their JsonProperty names and exposed
    /// read-only.
    /// </summary>
    [System.Serializable]
    public class LifetimeAward
    {
        [JsonProperty("linkingID")]
        private string m_LinkingID = string.Empty;

        [JsonProperty("rank")]
        private int m_Rank;

        [JsonProperty("timestamp")]
        private long m_Timestamp;

        public string LinkingID
        {
            get
            {
                return m_LinkingID;
            }
        }

        public int Rank
        {
            get
            {
                return m_Rank;
            }
        }

        /// <summary>
        /// Converts the stored long through DBTimeHelper on every access; GetSortedLifetimeAwards
        /// compares these converted values.
        /// </summary>
        public System.DateTime Timestamp
        {
            get
            {
                return DBTimeHelper.ConvertToDateTime(m_Timestamp);
            }
        }

        /// <summary>
        /// Looks up game-side award data from the linking ID and rank together.
        /// </summary>
        public GSLifetimeAward GetAwardData()
        {
            return GSLifetimeAward.GetAwardForRank(m_LinkingID, m_Rank);
        }
    }

    [System.Serializable]
    public class EventData
    {
        public Dictionary<string, GSSchedule> schedule;
    }

    public class UserSideQuest
    {
        public int ID;
        public int sideQuestID;
        public int endTS;
        public int complete;
        public int won;
        public int collected;
        public int slot;
        public int[] units;
    }

    public class GuildInfo
    {
        public int guildID;
        public int numMembers;
        public int guildType;
        public string name;
        public int guildTitanID;
        public int currentTitanDBID;
        public int currentTitanExp;
        public int currentTitanLvl;
        public int currentTitanExpAtLastChest;
        public string description;
        public int minPlayerLevel;
        public int language;
        public int flag;
        public int flagColour;
        public int points;
        public DonationBonus donationBonus;
        public Dictionary<int, TitanListData> titanList;
        public int level;
        public bool success;
        public string error;
        public int errorCode;
        public List<GuildMemberEntry> guildMembers;
    }

    public class UserRankUpdate
    {
        public int userID;
        public int rank;
    }

    public class DonationData
    {
        public int points;
        public int coins;
        public int exp;
        public DonationBonus donationBonus;
        public int itemID;
        public int quantity;
        public int rarity;
        public TitanListData titan;
        public bool chestAdded;
        public int chestTitanID;
        public int chestTitanExp;
    }

    public class DonationBonus
    {

        /// <summary>
        /// Both -1 defaults remain unless something sets the item and remaining time.
        /// </summary>
        public int itemID = -1;
        public long timeRemaining = -1;
    }

    public class TitanListData
    {
        public int guildID;
        public int id;
        public int titanID;
        public int exp;
        public int level;
        public int expAtLastChest;

        public TitanListData(int guildID, int id, int titanID, int exp, int level, int expAtLastChest)
        {
            this.guildID = guildID;
            this.id = id;
            this.titanID = titanID;
            this.exp = exp;
            this.level = level;
            this.expAtLastChest = expAtLastChest;
        }
    }

    public class GuildActivityLog
    {
        public int activityType;
        public long id;
        public int userID;
        public string userName;
        public string[] vals;
        public Character.StrippedDownCharacter[] chars;
        public long elapsedTime;
        public long ts;
        public string messageId;
        /// <summary>
        /// Holds a delegate alongside the plain data fields.
        /// </summary>
        public System.Action action;
    }

    public class JoinRequest
    {
        public long requestID;
        public int userID;
        public string username;
        public long elapsedTime;
    }

    public class DeveloperMessages
    {
        public long id;
        public string message;
        public long ts;
    }

    public class GuildMemberEntry
    {
        public int userID;
        public string username;
        public int guildID;
        public int rank;
        public int level;
        public int exp;
        public long elapsedTimeSinceJoined;
        public long timeSinceActive;
        public long joinedTimestamp;
        public int avatarClassID;
        public int guildPointsDonated;
        public int lifetimePointsDonated;
        public int trophies;
        public int eventScore;
    }

    public class GuildUnopenedChest
    {
        public int titanID;
        public int titanExp;
    }

    [System.Serializable]
    public class DungeonInfo
    {
        public int week;
        public int floorIndex;
        public int battleIndex;
        public bool rewardAvailable;
        public int deepestFloorIndex;
        public int deepestBattleIndex;
        public DungeonWeek weekInfo;
        public DungeonFloor[] floors;
        public DungeonUnit[] usingUnits;
        public DungeonPlayer[] players;
        public int tier;
        public int rank;
        public bool stuck;
        public DungeonLastWeek lastWeekUserInfo;
        public DungeonPlayer[] lastWeekPlayers;
    }


    [System.Serializable]
    public class DungeonFloor
    {
        public string foorIndex = default(string);
        public string floorID = default(string);
    }

    [System.Serializable]
    public class DungeonUnit
    {
        public int unitID;
        public float hpPct;
        public bool died;
        public bool discarded;
        public Dictionary<string, int> skills;

        /// <summary>
        /// Returns null for null input; otherwise returns a new unit with the scalar fields copied
        /// and a separate skills dictionary, so changing the clone's skills leaves the source's
        /// untouched.
        /// </summary>
        public static DungeonUnit Clone(DungeonUnit dungeonUnit)
        {
            if (dungeonUnit == null) return null;

            DungeonUnit newDun = new DungeonUnit();
            newDun.unitID = dungeonUnit.unitID;
            newDun.hpPct = dungeonUnit.hpPct;
            newDun.died = dungeonUnit.died;
            newDun.discarded = dungeonUnit.discarded;

            //add skills
            newDun.skills = new Dictionary<string, int>(6);
            // A source with null skills gets an empty dictionary in the clone, not null.
            if (dungeonUnit.skills != null)
            {
                foreach (var skill in dungeonUnit.skills)
                {
                    // Keys are strings and values ints, so copying the pairs fully separates the
                    // two maps.
                    newDun.skills.Add(skill.Key, skill.Value);
                }
            }

            return newDun;
        }
    }

    [System.Serializable]
    public class DungeonWeek
    {
        public int week;
        public float leftSecs;
        public float timeOffsetSecs;
        public float lockWeekSecs;
    }

    [System.Serializable]
    public class DungeonPlayer
    {
        public string username;
        public int userID;
        public int avatarClassID;
        public int rank;
        public int deepestFloorIndex;
        public int deepestBattleIndex;
        public int week;
        public int level;
        public string guildname;
        public int guildFlag;
        public int guildFlagColor;
    }

    [System.Serializable]
    public class DungeonLastWeek
    {
        public int week;
        public int tier;
        public int deepestFloorIndex;
        public int deepestBattleIndex;
        public bool weeklyRewardAvailable;
    }

    [System.Serializable]
    public class TournamentEventData
    {
        public string tournamentEventID;
        public int personalTrophies;
        public int personalRank;
        public int personalIndex;

        public int guildTrophies;
        public int guildTrophiesChange;
        public int guildRank;
        public int guildIndex;

        public int opponentTrophies;
        public int opponentIndex;
        public int opponentRank;

        public int opponentGuildTrophies;
        public int opponentGuildIndex;
        public int opponentGuildRank;

        public int winStreak;
        public int matchesPlayed;

        public bool personalRewardAvailable;
        public bool guildRewardAvailable;
    }
}
