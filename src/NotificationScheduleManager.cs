/*
 * Static holder with no methods: a private copy of the battle-to-inactivity map, plus pref keys
 * and repeat limits of 1 for two leave-app reminders.
 */
using UnityEngine;
using System.Collections.Generic;

public static class NotificationScheduleManager
{
    //local notifications

    static readonly Dictionary<int, NotificationType> INACTIVE_NOTIFICATIONS = new Dictionary<int, NotificationType>()
    {
        {0, NotificationType.Inactive01 },
        {107, NotificationType.Inactive02 },
        {207, NotificationType.Inactive03 }
    };

    const string leaveAppWithKeysRepeatLimitPrefKey = "leaveAppWithKeysRepeatLimit";
    const int leaveAppWithKeysRepeatLimit = 1;
    const string leaveAppWithUnclaimedGoalsRepeatLimitPrefKey = "leaveAppWithUnclaimedGoalsRepeatLimit";
    const int leaveAppWithUnclaimedGoalsRepeatLimit = 1;
}
