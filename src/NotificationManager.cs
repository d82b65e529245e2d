/*
 * Schedules local reminders from static notification data. Before handing each one to a
 * NotificationQueue component, it moves the reminder out of configured quiet hours and spaces it
 * from reminders already queued, letting priority decide which one moves. Init adds the queue and
 * push components and passes PrepNotifications to the queue as a callback. PrepNotifications runs
 * a fixed series of builders. Each builder checks user state and a PlayerPrefs cooldown, then
 * calls QueueNotification. The quiet-hour and gap settings are read from GSProperties once,
 * lazily, by whichever of Init or QueueNotification runs first.
 */
using ca.emeraldcitygames.localnotifications;
using ServerObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builders may run in any pass, so QueueNotification can be called before Init; that is why it
/// loads the properties itself.
/// </summary>
public class NotificationManager : Singleton<NotificationManager>
{
    //Properties
    public static readonly string NOTIFICATION_RESTRICTION_MIN_PERIOD_PROPERTY = "minimum notification period";
    /// <summary>
    /// These keys are read by GetProperties. The start and end values are whole hours, compared
    /// with DateTime.Hour: start is the evening hour where quiet time begins and end is the morning
    /// hour where it stops.
    /// </summary>
    public static readonly string NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY = "notification restriction start hour";
    public static readonly string NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY = "notification restriction end hour";
    /// <summary>
    /// This key holds the minimum spacing, in seconds, that CheckNotificationGap keeps between two
    /// queued reminders.
    /// </summary>
    public static readonly string NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY = "minimum time between notifications in seconds";




    //Colors
    private const string NOTIFICATION_COLOR = "#7D49FFFF";
    //Components
    private NotificationQueue m_NotificationQueue;
    /// <summary>
    /// Only QueueNotification's second branch uses this component, and that branch requires
    /// useLocalQueue to be false.
    /// </summary>
    private PushNotifications m_PushNotification;
    //status
    private int m_RestrictionStart = -1;
    /// <summary>
    /// Stays -1 until GetProperties runs. QueueNotification always loads the properties before
    /// CheckRestrictedTime reads this value.
    /// </summary>
    private int m_RestrictionEnd = -1;
    /// <summary>
    /// Seconds; stays -1 until the properties are loaded.
    /// </summary>
    private int m_NotificationGap = -1;
    private bool m_IsInited;
    /// <summary>
    /// Set by GetProperties, so later calls to Init or QueueNotification skip re-reading
    /// GSProperties.
    /// </summary>
    private bool m_GotProperties;
    //Debug
    private bool m_ShowLogs;

    /// <summary>
    /// Loads properties if needed, then adds the queue and push components to this GameObject and
    /// initializes them. The queue receives the notification color, the log flag and
    /// PrepNotifications as its callback.
    /// </summary>
    public void Init()
    {
        if (!m_GotProperties)
        {
            GetProperties();
        }

        if (!m_IsInited)
        {
            m_IsInited = false;
            m_NotificationQueue = gameObject.AddComponent<NotificationQueue>();
            m_PushNotification = gameObject.AddComponent<PushNotifications>();

            if (m_NotificationQueue != null)
            {
                m_NotificationQueue.Init(ColorConstants.FromHex(NOTIFICATION_COLOR), m_ShowLogs, PrepNotifications);
            }
            if (m_PushNotification != null)
            {
                m_PushNotification.Init(m_ShowLogs);
            }
        }
    }

    /// <summary>
    /// Copies the log flag from DebugLogSettings.ChatLogs and reads the three restriction values by
    /// property id.
    /// </summary>
    void GetProperties()
    {
        m_ShowLogs = DebugLogSettings.ChatLogs;
        m_RestrictionEnd = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_END_HOUR_PROPERTY);
        m_RestrictionStart = GSProperties.ByIdAsInt(NOTIFICATION_RESTRICTION_START_HOUR_PROPERTY);
        m_NotificationGap = GSProperties.ByIdAsInt(NOTIFICATION_MIN_TIME_BETWEEN_PROPERTY);
        m_GotProperties = true;
    }

    /// <summary>
    /// Looks up the static data for the id; with no data, nothing is queued. The delay is first
    /// shifted out of quiet hours and then spaced against queued reminders. A LeaveAppWithKeys
    /// reminder shows the user's current count of item category 4 as its badge; every other type
    /// uses the configured badge count.
    /// </summary>
    public void QueueNotification(string id, float delay)
    {
        if (!m_GotProperties)
        {
            GetProperties();
        }
        bool useLocalQueue = true;
        GSNotifications notificationData = GSStaticData<GSNotifications>.ByID(id);

        // The Unity bool conversion is false when the component was never added or has been
        // destroyed.
        if (m_NotificationQueue && useLocalQueue)
        {
            if (notificationData != null)
            {
                // The gap is checked at the time the reminder lands, after the quiet-hour shift; a
                // negative result means a higher-priority reminder already sits within the gap, and
                // reaches the queue as is.
                delay = CheckRestrictedTime(delay);
                delay = CheckNotificationGap(id, delay);

                int badgeCount = 0;
                switch (notificationData.type)
                {
                    case NotificationType.LeaveAppWithKeys:
                        badgeCount = BlitzHelper.currentUser.GetItemCategoryCount(4);
                        break;

                    default:
                        badgeCount = notificationData.badges;
                        break;
                }

                m_NotificationQueue.QueueNotification(id, notificationData.localizedHeaderText, notificationData.localizedDisplayText, delay, badgeCount);
            }
        }
        else if (m_PushNotification != null && !useLocalQueue)
        {
            m_PushNotification.ScheduleNotification(notificationData.type, notificationData.localizedDisplayText, notificationData.image, (int)delay);
        }
    }

    float CheckNotificationGap(string id, float delay, bool reschedule = false)
    {
        foreach (var item in m_NotificationQueue.QueuedNotifications())
        {
            // A conflict exists only when the new delay falls in [existing delay, existing delay +
            // gap). Only reminders at or before the new one are tested. Example with gap 600: an
            // existing reminder at 1000 and a new one at 1200 conflict, because 1200 lies in
            // [1000, 1600).
            if (delay >= item.Value.delay && delay < item.Value.delay + m_NotificationGap)
            {
                GSNotifications notificationData = GSStaticData<GSNotifications>.ByID(item.Key);
                GSNotifications newNotificationData = GSStaticData<GSNotifications>.ByID(id);
                // A larger priority number wins. A tie counts as the new reminder winning.
                if (notificationData.priority > newNotificationData.priority)
                {
                    if (reschedule)
                    {
                        //there are two notifications that are really close to each other, we don't want to schedule any of them, so return -1
                        return -1;
                    }

                    // On the first conflict with a stronger reminder, the loop runs once more with
                    // the same delay and reschedule set. Meeting that reminder again returns -1.
                    return CheckNotificationGap(id, delay, true);
                }

                // The weaker existing reminder is removed and queued again at the new delay plus
                // the gap. That call goes back through QueueNotification, so it gets its own
                // quiet-hour shift and gap check. In the example it moves to 1800.
                m_NotificationQueue.DeQueueNotification(item.Key);
                QueueNotification(item.Key, delay + m_NotificationGap);
            }
        }

        return delay;
    }

    /// <summary>
    /// The quiet window runs from the start hour to the end hour across midnight. Early-morning
    /// times move forward by whole hours. Example with end 9: 06:30 moves 3h to 09:30. Late times
    /// are pulled back to the start hour. Example with start 22: 7200s from 21:15 is 23:15, and
    /// 7200−3600−900 = 2700 lands at 22:00.
    /// </summary>
    float CheckRestrictedTime(float delay)
    {
        float delay2 = delay;
        DateTime scheduleTime = DateTime.Now.AddSeconds(delay);
        if (scheduleTime.Hour < m_RestrictionEnd)
        {
            delay2 += (m_RestrictionEnd - scheduleTime.Hour) * 3600;
        }
        else if (scheduleTime.Hour >= m_RestrictionStart)
        {
            delay2 -= (scheduleTime.Hour - m_RestrictionStart) * 3600;
            delay2 -= scheduleTime.Minute * 60;
            // The window's start already past: whole hours on to its end the next morning instead.
            if (delay2 <= 0)
            {
                // Example with start 22, end 9: 600s from 22:30 lands at 22:40. The pull-back
                // gives 600−0−2400 < 0, so the delay becomes 600 + (24−22+9)·3600 and the reminder
                // lands at 09:40.
                delay2 = delay + (24 - scheduleTime.Hour + m_RestrictionEnd) * 3600;
            }
        }
        return delay2;
    }

    /// <summary>
    /// Does nothing if the queue component is absent.
    /// </summary>
    public void CancelNotification(string id)
    {
        if (m_NotificationQueue)
        {
            m_NotificationQueue.CancelNotification(id);
        }
    }

    /// <summary>
    /// Returns a fresh empty dictionary when there is no queue, so callers can iterate without a
    /// null check.
    /// </summary>
    public Dictionary<string, NotificationQueue.QueuedNotificationEntry> QueuedNotifications()
    {
        if (m_NotificationQueue)
        {
            return m_NotificationQueue.QueuedNotifications();
        }
        return new Dictionary<string, NotificationQueue.QueuedNotificationEntry>();
    }

    /// <summary>
    /// Picks the DailyRewardReady entry whose index equals the number of days claimed and queues it
    /// for the next reward time. Only the first match is used.
    /// </summary>
    public void SetupDailyRewardNotification()
    {
        List<string> dailyRewardNotifications = GSNotifications.GetAllOfType(NotificationType.DailyRewardReady);
        int dayClaimed = ResetTimerManager.DaysClaimed();
        for (int i = 0; i < dailyRewardNotifications.Count; i++)
        {
            GSNotifications data = GSStaticData<GSNotifications>.ByID(dailyRewardNotifications[i]);
            if (data.index == dayClaimed)
            {
                QueueNotification(data.id, ResetTimerManager.GetSecsTillNextDailyReward());
                break;
            }
        }
    }

    /// <summary>
    /// Picks the BrawlOver entry whose index equals the current brawl tier. Its delay is the
    /// brawl's remaining seconds, truncated to an int.
    /// </summary>
    public void SetupBrawlOver()
    {
        List<string> brawlOverNotifications = GSNotifications.GetAllOfType(NotificationType.BrawlOver);
        int dayClaimed = ResetTimerManager.DaysClaimed();
        for (int i = 0; i < brawlOverNotifications.Count; i++)
        {
            GSNotifications data = GSStaticData<GSNotifications>.ByID(brawlOverNotifications[i]);
            if((BrawlManager.Instance.GetBrawlCache().tier == data.index))
            {
                QueueNotification(data.id, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd);
                break;
            }
        }
    }

    /// <summary>
    /// Order matters: each builder's reminders are gap-checked against those queued by earlier
    /// builders. On equal priority, the reminder queued earlier is the one pushed back.
    /// </summary>
    public void PrepNotifications()
    {
        LootTokenNotification();
        DaysInactiveNotifications();
        LeaveAppWithSummonKeys();
        LeaveAppWithUnclaimedGoals();
        DailyGoalExpireWarning();
        MysteryLetter();
        QuestComplete();
        BrawlEnding();
    }

    /// <summary>
    /// Queues the stamina reminder only while stamina is still refilling, with the refill time as
    /// its delay.
    /// </summary>
    void LootTokenNotification()
    {
        float lootTokenTime = QuickLootStaminaManager.Instance != null ? QuickLootStaminaManager.Instance.GetSecondsUntilFullQuickLootStam() : 0;
        GSNotifications data = GSStaticData<GSNotifications>.ByID("StaminaFullGeneric");
        if (QuickLootStaminaManager.Instance != null && QuickLootStaminaManager.Instance.GetSecondsUntilFullQuickLootStam() > 0)
        {
            QueueNotification(data.id, lootTokenTime);
        }
    }

    /// <summary>
    /// Chooses the inactivity type by progress. Scanning the map's non-zero battle keys in
    /// enumeration order, it picks the first battle whose win key the user lacks. Example: holding
    /// 107's key but not 207's gives Inactive03. If no key matches, it falls back to 0, which is
    /// Inactive01. Every notification of the chosen type is then queued at its own configured
    /// delay.
    /// </summary>
    void DaysInactiveNotifications()
    {
        if (BlitzHelper.currentUser != null)
        {
            int closestBattleKeyNotComplete = 0;
            foreach (var key in INACTIVE_NOTIFICATIONS.Keys)
            {
                if (key != 0 && DB.BattleDB.s_Battles.ContainsKey(key) &&
                    !BlitzHelper.currentUser.keys.ContainsKey(DB.BattleDB.s_Battles[key].winKey))
                {
                    closestBattleKeyNotComplete = key;
                    break;
                }
            }

            List<string> inactiveData = GSNotifications.GetAllOfType(INACTIVE_NOTIFICATIONS[closestBattleKeyNotComplete]);
            if (inactiveData != null)
            {
                for (int i = 0; i < inactiveData.Count; i++)
                {
                    GSNotifications data = GSStaticData<GSNotifications>.ByID(inactiveData[i]);
                    QueueNotification(data.id, data.delaySeconds);
                }
            }
        }
    }

    /// <summary>
    /// Keys are battle ids looked up in DB.BattleDB.s_Battles. Key 0 is the fallback entry, and the
    /// scan skips it.
    /// </summary>
    static readonly Dictionary<int, NotificationType> INACTIVE_NOTIFICATIONS = new Dictionary<int, NotificationType>()
    {
        {0, NotificationType.Inactive01 },
        {107, NotificationType.Inactive02 },
        {207, NotificationType.Inactive03 }
    };

    /// <summary>
    /// The pref stores ticks of the last time this was queued. The default "0" gives DateTime(0),
    /// which passes the first check. A negative configured cooldown disables the gate. The other
    /// builders gate on this same pref.
    /// </summary>
    void LeaveAppWithSummonKeys()
    {
        GSNotifications leftAppWithKeysData = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
        // The cooldown's start: the ticks of the last time queued, in the pref named after the enum.
        DateTime leftWithKeysCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));

        if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetItemCategoryCount(4) > 0)
        {
            // Passes when the last queue time is older than now minus the cooldown in seconds, or
            // when the cooldown is negative.
            if (leftWithKeysCooldown < DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown * -1) || leftAppWithKeysData.cooldown < 0)
            {
                QueueNotification(leftAppWithKeysData.id, leftAppWithKeysData.delaySeconds);
                PlayerPrefs.SetString(NotificationType.LeaveAppWithKeys.ToString(), DateTime.Now.Ticks.ToString());
            }
        }
    }

    /// <summary>
    /// Queues once if any active quest has progress of at least 1, then stops. The cooldown gate
    /// reads the LeaveAppWithKeys ticks pref, while the time written goes under this reminder's own
    /// key.
    /// </summary>
    void LeaveAppWithUnclaimedGoals()
    {
        GSNotifications leftAppWithKeysData = GSStaticData<GSNotifications>.ByID("LeftAppWithUnclaimedGoals");
        DateTime leftWithKeysCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));

        if (BlitzHelper.currentUser != null)
        {
            if (leftWithKeysCooldown < DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown * -1) || leftAppWithKeysData.cooldown < 0)
            {
                for (int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++)
                {
                    if (BlitzHelper.currentUser.activeQuests[i].progress >= 1)
                    {
                        QueueNotification(leftAppWithKeysData.id, leftAppWithKeysData.delaySeconds);
                        PlayerPrefs.SetString("LeftAppWithUnclaimedGoals", DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown).ToString());
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the soonest expiry among active quests, using DB time. It needs DBTimeHelper to be
    /// initialized and at least one active quest.
    /// </summary>
    void DailyGoalExpireWarning()
    {
        GSNotifications leftAppWithKeysData = GSStaticData<GSNotifications>.ByID("DailyGoalsExpiring");
        DateTime leftWithKeysCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));
        float lowestSeconds = -1;

        if (BlitzHelper.currentUser != null)
        {
            if (leftWithKeysCooldown < DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown * -1) || leftAppWithKeysData.cooldown < 0)
            {
                if (DBTimeHelper.initialized && BlitzHelper.currentUser.activeQuests != null && BlitzHelper.currentUser.activeQuests.Length > 0)
                {
                    foreach (var item in BlitzHelper.currentUser.activeQuests)
                    {
                        float seconds = DBTimeHelper.SecondsUntilTimestamp(item.expireTs);

                        // Only goals expiring within a week count; the reminder comes at the
                        // configured delay, or at the nearest expiry if that is sooner.
                        if (seconds > 0 && seconds < 7 * 24 * 60 * 60 && (lowestSeconds < 0 || seconds < lowestSeconds))
                        {
                            // Truncated to whole seconds. Example: with a configured delay of 7200
                            // and the nearest goal expiring in 3600, the reminder is queued at
                            // 3600.
                            lowestSeconds = (int)seconds;
                        }
                    }

                    if (lowestSeconds > 0)
                    {

                        QueueNotification(leftAppWithKeysData.id, Mathf.Min(leftAppWithKeysData.delaySeconds, lowestSeconds));
                        PlayerPrefs.SetString("DailyGoalsExpiring", DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown).ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs items of category 4, a passed cooldown and an unread mysterious letter, meaning readTS
    /// is 0 or less. It fires only while the account is less than a day old.
    /// </summary>
    void MysteryLetter()
    {
        GSNotifications leftAppWithKeysData = GSStaticData<GSNotifications>.ByID("MysteriousLetterUnread");
        DateTime leftWithKeysCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));
        if (BlitzHelper.currentUser != null && BlitzHelper.currentUser.GetItemCategoryCount(4) > 0)
        {
            if (leftWithKeysCooldown < DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown * -1) || leftAppWithKeysData.cooldown < 0)
            {
                List<Mail> mail = MailManager.GetMail();
                if (mail == null)
                {
                    return;
                }

                bool mysteryLetterUnread = false;
                for (int i = 0; i < mail.Count; i++)
                {
                    if (mail[i].mailID == Mail.MYSTERIOUS_LETTER_ID && mail[i].readTS <= 0)
                    {
                        mysteryLetterUnread = true;
                    }
                }

                if (mysteryLetterUnread)
                {
                    // The creation timestamp is Unix seconds from the UTC epoch and is compared
                    // against DB time.
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    DateTime date = epoch.AddSeconds(BlitzHelper.currentUser.creationTimestamp);
                    int secondsElapsed = Mathf.FloorToInt((float)(DBTimeHelper.GetCurrentDBDateTime() - date).TotalSeconds);
                    if (secondsElapsed < 86400)
                    {
                        // Lands when the account turns one day old. Example: created 20h ago gives
                        // 86400 − 72000 = 14400s.
                        QueueNotification(leftAppWithKeysData.id, 86400 - secondsElapsed);
                        PlayerPrefs.SetString("MysteriousLetterUnread", DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown).ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reuses the LeftAppWithKeys data and pref. Its delay is the time until the earliest-ending
    /// side quest.
    /// </summary>
    void QuestComplete()
    {
        GSNotifications leftAppWithKeysData = GSStaticData<GSNotifications>.ByID("LeftAppWithKeys");
        DateTime leftWithKeysCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));

        if (BlitzHelper.currentUser != null)
        {
            if (leftWithKeysCooldown < DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown * -1) || leftAppWithKeysData.cooldown < 0)
            {
                if (SideQuestManager.Instance != null && SideQuestManager.Instance.userSideQuests != null)
                {
                    // With no side quests this yields 0, which makes the difference negative, so
                    // nothing is queued.
                    int sideQuestAvailableIn = SideQuestManager.Instance.userSideQuests.OrderBy(x => x.endTS).FirstOrDefault()?.endTS ?? 0;
                    int secsTillNextSideQuest = sideQuestAvailableIn - (int)DBTimeHelper.GetCurrentDBTimestamp();

                    if (secsTillNextSideQuest > 0)
                    {
                        QueueNotification(leftAppWithKeysData.id, secsTillNextSideQuest);
                        PlayerPrefs.SetString(NotificationType.LeaveAppWithKeys.ToString(), DateTime.Now.Ticks.ToString());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires a level above the pvp unlock level, a cached brawl and every placement-match key.
    /// The reminder is queued for the brawl's end.
    /// </summary>
    void BrawlEnding()
    {
        GSNotifications leftAppWithKeysData = GSStaticData<GSNotifications>.ByID("BrawlWillEnd");
        DateTime leftWithKeysCooldown = new DateTime(Convert.ToInt64(PlayerPrefs.GetString(NotificationType.LeaveAppWithKeys.ToString(), "0")));

        if (BlitzHelper.currentUser != null)
        {
            if (leftWithKeysCooldown < DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown * -1) || leftAppWithKeysData.cooldown < 0)
            {
                if (BlitzHelper.currentUser.GetLevel() > GSLevelUnlock.ByFeature("pvp") &&
                   BrawlManager.Instance != null && BrawlManager.Instance.GetBrawlCache() != null)
                {
                    int keys = 0;
                    for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
                    {
                        if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                        {
                            keys += 1;
                        }
                    }

                    // The counter reaches the array length only when the user holds every key in
                    // it.
                    if (keys >= DB.PvpDB.s_PlacementMatchkeys.Length)
                    {
                        QueueNotification(leftAppWithKeysData.id, (int)BrawlManager.Instance.GetBrawlCache().secondsUntilEnd);
                        PlayerPrefs.SetString("BrawlWillEnd", DateTime.Now.AddSeconds(leftAppWithKeysData.cooldown).ToString());
                    }
                }
            }
        }
    }

}
