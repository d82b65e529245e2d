// Stand-in for the ca.emeraldcitygames local notifications plug-in's NotificationQueue component:
// it keeps the scheduled local notifications by id (title, message, badge count, and the time it
// fires, as a device keeps it: the delay read back is counted from now, and one whose time has
// passed is gone) so they can be read, moved and cancelled; nothing is shown by a device.
// When the app goes to the background (OnApplicationPause(true)) it calls the game's callback given
// to Init, which queues the reminders of leaving; when the app comes back they are withdrawn and the
// schedule is again the one queued before it left (each at its own time), so the next leave queues
// its reminders as the first did, not checked against the last leave's.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ca.emeraldcitygames.localnotifications
{
    public class NotificationQueue : MonoBehaviour
    {
        public class QueuedNotificationEntry
        {
            public string id;
            public string title;
            public string message;
            public float delay;
            public int badgeCount;
            public DateTime at;
        }

        Dictionary<string, QueuedNotificationEntry> m_Queue = new Dictionary<string, QueuedNotificationEntry>();
        Dictionary<string, QueuedNotificationEntry> m_BeforeLeaving;
        Color m_Color;
        bool m_ShowLogs;
        Action m_PrepNotifications;

        public void Init(Color color, bool showLogs, Action prepNotifications)
        {
            m_Color = color;
            m_ShowLogs = showLogs;
            m_PrepNotifications = prepNotifications;
        }

        // A delay of zero or less is a time already past: it is not scheduled. Queueing an id again
        // replaces its notification.
        public void QueueNotification(string id, string title, string message, float delay, int badgeCount)
        {
            if (delay <= 0f)
            {
                if (m_ShowLogs)
                    Debug.Log("NotificationQueue: not scheduling " + id + ", delay " + delay);
                return;
            }
            m_Queue[id] = new QueuedNotificationEntry
            {
                id = id,
                title = title,
                message = message,
                delay = delay,
                badgeCount = badgeCount,
                at = DateTime.Now.AddSeconds(delay),
            };
            if (m_ShowLogs)
                Debug.Log("NotificationQueue: scheduled " + id + " in " + delay + " s");
        }

        public void DeQueueNotification(string id)
        {
            m_Queue.Remove(id);
        }

        public void CancelNotification(string id)
        {
            if (m_Queue.Remove(id) && m_ShowLogs)
                Debug.Log("NotificationQueue: cancelled " + id);
        }

        // A copy of the schedule, so a caller may queue or cancel while going through it.
        public Dictionary<string, QueuedNotificationEntry> QueuedNotifications()
        {
            foreach (QueuedNotificationEntry entry in new List<QueuedNotificationEntry>(m_Queue.Values))
            {
                entry.delay = (float)(entry.at - DateTime.Now).TotalSeconds;
                if (entry.delay <= 0f)
                    m_Queue.Remove(entry.id);
            }
            return new Dictionary<string, QueuedNotificationEntry>(m_Queue);
        }

        void OnApplicationPause(bool paused)
        {
            if (paused && m_PrepNotifications != null)
            {
                m_BeforeLeaving = QueuedNotifications();
                m_PrepNotifications();
            }
            else if (!paused && m_BeforeLeaving != null)
            {
                m_Queue = m_BeforeLeaving;
                m_BeforeLeaving = null;
            }
        }
    }
}
