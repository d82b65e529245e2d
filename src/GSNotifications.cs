/*
 * Describes notification templates and looks them up by notification type and position. Init
 * groups every row's ID by type into lists sorted by index, and both lookups call Init on first
 * use. ByTypeAndSubtypeIndex expects each list position to equal the row's index value.
 * PostRuntimeFill localizes the display text and header once after load.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using Core;
using UnityEngine;

[System.Serializable]
public class GSNotifications : GSStaticData<GSNotifications>
{
	public NotificationType type;
	public int index;
	public int delaySeconds;
	public int priority;
	public string displayText = Str.EMPTY;
	public string localizedDisplayText = Str.EMPTY;
	public string localizedHeaderText = Str.EMPTY;
	public string image = Str.EMPTY;
    public NotificationFormat format;
	public int badges;
    public int cooldown = -1;
    public string displayHeader = Core.Str.EMPTY;

	private static string[] notificationTypeNames;
    
    /// <summary>
    /// Null until Init runs. Each list holds row IDs in ascending index order.
    /// </summary>
    private static Dictionary<NotificationType, List<string>> staticNotificationIDsByType = null;
    public static GSNotifications ByTypeAndSubtypeIndex(NotificationType notificationType, int notificationSubtypeIndex)
    {
        if (staticNotificationIDsByType == null)
        {
            Init();
        }

        if (!staticNotificationIDsByType.ContainsKey(notificationType))
        {
            Debug.LogError("GSNotifications.ScheduleNotification: Notification of type " + notificationType.ToString() + " is not recognized.");
            return null;
        }

        // An out-of-range position falls back to the first entry, so asking for 5 in a three-entry
        // list gives position 0.
        if (notificationSubtypeIndex < 0 || notificationSubtypeIndex >= staticNotificationIDsByType[notificationType].Count)
            notificationSubtypeIndex = 0;

        GSNotifications notificationFormat = GSStaticData<GSNotifications>.ByID(staticNotificationIDsByType[notificationType][notificationSubtypeIndex]);

        // Debug check to make sure notifications are well-suited for assembly in linear progression
        if (notificationSubtypeIndex != notificationFormat.index)
        {
            // With indexes 0 and 2, position 1 holds the index-2 row, so this logs but still
            // returns that row.
            Debug.LogError("GSNotifications.ByTypeAndIndex: Notification with id " + notificationFormat.id + " and index " + notificationFormat.index + 
                " is out of place at index " + notificationSubtypeIndex + ".");
        }

	    return notificationFormat;
    }

    // Get all notification ids of a certain type.
    public static List<string> GetAllOfType(NotificationType notificationType)
    {
        if (staticNotificationIDsByType == null)
        {
            Init();
        }

        if (!staticNotificationIDsByType.ContainsKey(notificationType))
        {
            Debug.LogError("GSNotifications.ScheduleNotification: Notification of type " + notificationType.ToString() + " is not recognized.");
            return null;
        }

        List<string> notificationTypes = staticNotificationIDsByType[notificationType];

        if (notificationTypes == null)
        {
            Debug.LogError("GSNotifications.GetAllOfType: No Type of " + notificationType + " in data.");
        }

        // The cached list itself is returned, so a caller that changes it also changes later
        // lookups.
        return staticNotificationIDsByType[notificationType];
    }
    
    private static void Init()
    {
        staticNotificationIDsByType = new Dictionary<NotificationType, List<string>>();
        // The type names are read once and kept across rebuilds.
        if (notificationTypeNames == null)
            notificationTypeNames = System.Enum.GetNames(typeof(NotificationType));
        foreach (GSNotifications gs in data.Values)
        {
            NotificationType enumType = gs.type;
            
            // There is an explicit 0 enum type that we will allow, but any other 0 enum type is an error.
            if (enumType == 0 && !Str.StartsWith(gs.type.ToString(), "_"))
            {
				// After this error the row is still grouped under the zero type.
				Debug.LogError("GSNotifications.PostRuntimeFill: Notification with id " + gs.id + " has the unrecognized type " + gs.type + ".");
            }

            if (!staticNotificationIDsByType.ContainsKey(enumType))
            {
                staticNotificationIDsByType.Add(enumType, new List<string>());
            }
            // A repeated ID is added only once per type.
            if (!staticNotificationIDsByType[enumType].Contains(gs.id))
            {
                // Assemble the notification_ids in sorted order by index
                int placeIn = -1;
                // This is an insertion sort: the new ID goes before the first entry with a larger
                // index, so equal indexes keep their arrival order. Rows arriving with indexes 2,
                // 0, 1 give [2], then [0, 2], then [0, 1, 2].
                for (int i = 0; i < staticNotificationIDsByType[enumType].Count; ++i)
                {
                    if (gs.index < ByID(staticNotificationIDsByType[enumType][i]).index)
                    {
                        placeIn = i;
                        break;
                    }
                }

                if (placeIn >= 0)
                {
                    staticNotificationIDsByType[enumType].Insert(placeIn, gs.id);
                }
                else
                {
                    staticNotificationIDsByType[enumType].Add(gs.id);
                }
            }
        }
    }
    
    public override void PostRuntimeFill()
	{
        // Empty source text leaves the localized field at its empty default.
        if (!displayText.IsEmpty())
        {
            localizedDisplayText = LocUtil.Localize(displayText);
        }

        if (!displayHeader.IsEmpty())
        {
            localizedHeaderText = LocUtil.Localize(displayHeader);
        }
    }
}
