/*
 * Tracks server-driven reset timers per ResetType in PlayerPrefs, under "RESETPREF_" plus the enum
 * name. TryResetableAction asks the server to perform the action when the cached timer has run
 * out, or when none is cached yet. A response caches the new reset timestamps and raises
 * OnTimersUpdated. Daily-reward progress is read separately from a JSON entry in BlitzPlayerPrefs.
 */
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using DB;
using Newtonsoft.Json;

public class ResetTimerManager
{
    #region RESET_TYPES
    /// <summary>
    /// CacheServerTimeResponse casts the server's numeric ids to this enum, and the enum names form
    /// the pref keys. freeSummon is 1 and dailyReward is 2.
    /// </summary>
    public enum ResetType
    {
        freeSummon = 1,
        dailyReward,
    }
    #endregion

    #region Structs and Classes
    /// <summary>
    /// lastResetTS is cut to an int when it is cached.
    /// </summary>
    public class ResetTime
    {
        public int ID;
        public long lastResetTS;

        public ResetTime(int ID, long lastResetTS)
        {
            this.ID = ID;
            this.lastResetTS = lastResetTS;
        }
    }

    /// <summary>
    /// Deserialized from the daily-reward pref. Only startTs and dayClaimed are read here.
    /// </summary>
    public class DailyRewardJsonObject
    {
        public int dailyRewardID;
        public int dayClaimed;
        public int realDay;
        public int startTs;
        public string GSSummonKeyID;
    }
    #endregion


    /// <summary>
    /// DailyKeyTimeCheck tries the free summon only while the user holds none of this item.
    /// </summary>
    public static readonly int DAILY_SUMMON_KEY_ID = 210;
    public static readonly string dailyRewardPrefKey = "RESETPREF_DAILYREWARD";

    #region Events
    public delegate void TimersUpdated(ResetTime[] newTimes);
    public static event TimersUpdated OnTimersUpdated;
    #endregion

    /// <summary>
    /// Types with a server request in flight. A type is added before sending and removed in the
    /// response callback, which blocks duplicate requests.
    /// </summary>
    static List<ResetType> activeActionTries = new List<ResetType>();

    public static bool TryingResetableAction(ResetType type)
    {
        return activeActionTries.Contains(type);
    }

    /// <summary>
    /// Skipped during the intro tutorial or while the same type is already in flight. With a cached
    /// timer, the request is sent only once TimeTillNextReset is 0 or less. With no cached timer it
    /// is always sent. In both cases the callback runs only when the response is non-null.
    /// </summary>
    static void TryResetableAction(ResetType type, Action actionResetCallback = null)
    {
        if (IntroTutorialManager.isTutorial || activeActionTries.Contains(type))
        {
            return;
        }

        //Check if time has passed
        if (PlayerPrefs.HasKey("RESETPREF_" + type.ToString()))
        {
            if (TimeTillNextReset(type) <= 0)
            {
                activeActionTries.Add(type);
                ServerManager.Instance.SendMSG_doResetableAction(type, (ServerObj_Response resp) =>
                {
                    if (activeActionTries.Contains(type))
                    {
                        activeActionTries.Remove(type);
                    }

                    if (resp != null)
                    {
                        if (resp.resetTimers != null)
                        {//restore cache
                            CacheServerTimeResponse(resp.resetTimers);
                        }

                        if (actionResetCallback != null)
                        {
                            actionResetCallback();
                        }
                    }

                });
            }
        }
        else
        {
            activeActionTries.Add(type);
            ServerManager.Instance.SendMSG_doResetableAction(type, (ServerObj_Response resp) =>
            {
                if (activeActionTries.Contains(type))
                {
                    activeActionTries.Remove(type);
                }

                if (resp != null)
                {
                    if (resp.resetTimers != null)
                    {//restore cache
                        CacheServerTimeResponse(resp.resetTimers);
                        // This branch also makes the hero summoner menu re-check its keys after
                        // caching.
                        if (VillageManager.Instance != null)
                        {
                            menu_HeroSummoner summonerMenu = VillageManager.Instance.GetMenu<menu_HeroSummoner>(VillageManager.MenuType.Menu_HeroSummoner);
                            if (summonerMenu)
                            {
                                summonerMenu.ForceCheckKeys();
                            }
                        }
                    }

                    if (actionResetCallback != null)
                    {
                        actionResetCallback();
                    }
                }

            });
        }
    }
    #region GOALS
    /// <summary>
    /// The next reward falls at startTs plus one day per claimed day. Example: dayClaimed 2 gives
    /// startTs + 172800, and the result is the seconds DBTimeHelper reports until then. Returns -10
    /// when no pref exists.
    /// </summary>
    public static int GetSecsTillNextDailyReward()
    {
        if (BlitzPlayerPrefs.HasKey(dailyRewardPrefKey))
        {
            var dailyRewardPref = BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null);
            DailyRewardJsonObject prefData = JsonConvert.DeserializeObject<DailyRewardJsonObject>(BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null));
            return (int)DBTimeHelper.SecondsUntilTimestamp((prefData.startTs + (prefData.dayClaimed * 24 * 60 * 60)));
        }

        return -10;
    }

    /// <summary>
    /// Returns 0 when no daily-reward pref exists.
    /// </summary>
    public static int DaysClaimed()
    {
        if (BlitzPlayerPrefs.HasKey(dailyRewardPrefKey))
        {
            var dailyRewardPref = BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null);
            DailyRewardJsonObject prefData = JsonConvert.DeserializeObject<DailyRewardJsonObject>(BlitzPlayerPrefs.GetString(dailyRewardPrefKey, null));
            return prefData.dayClaimed;
        }

        return 0;
    }
    #endregion
    /// <summary>
    /// Users below level 3 are skipped.
    /// </summary>
    public static void DailyKeyTimeCheck(Action actionResetCallback = null)
    {
        if (BlitzHelper.currentUser.GetLevel() < 3)
        {
            return;
        }

        if(!BlitzHelper.currentUser.HasItems(new Dictionary<int, int>(){{ DAILY_SUMMON_KEY_ID, 1 }}))
        {
            TryResetableAction(ResetType.freeSummon, actionResetCallback);
        }
        
    }

    /// <summary>
    /// Adds the configured reset period to the seconds DBTimeHelper reports until the cached
    /// last-reset timestamp, which is 0 if none is cached. Example: a period of 86400 and a
    /// reported -90000 give -3600, which counts as run out.
    /// </summary>
    public static int TimeTillNextReset(ResetType resetType)
    {
        int lastResetPref = (int)DBTimeHelper.SecondsUntilTimestamp(PlayerPrefs.GetInt("RESETPREF_" + resetType.ToString(), 0));
        return ResetTimeDB.GetResetTime((int)resetType).sec + lastResetPref;
    }

    /// <summary>
    /// Stores each timer's last reset as an int pref. It then notifies listeners and refreshes the
    /// alert notifications.
    /// </summary>
    private static void CacheServerTimeResponse(ResetTime[] resetTimes)
    {
        for (int i = 0; i < resetTimes.Length; i++)
        {
            ResetType type = (ResetType)resetTimes[i].ID;
            PlayerPrefs.SetInt("RESETPREF_" + type.ToString(), (int)resetTimes[i].lastResetTS);
        }

        if (OnTimersUpdated != null)
        {
            OnTimersUpdated(resetTimes);
        }

        AlertManager.UpdateUpgradeNotifications();
    }
}
