using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the game's alerts (a "new" thing to look at, or an action available), each for an
/// associated ID in a category, and tells the NotificationHandlers of a category when its alerts
/// change: at the end of the frame, or at once when a clear asks for it. The alerts last until
/// the game restarts.
/// </summary>
public partial class AlertManager : Singleton<AlertManager>
{
	public enum AlertType
	{
		New,
		ActionAvailable,
	}

	public enum AlertCategory
	{
		Hero,
		Pet,
		DailyGoal,
		Achievement,
		SideQuest,
		News,
		GuildGifts,
		GuildChest,
		GuildChatMessage,
		GuildJoined,
		ProgressionEvent,
		RaidEvent,
		TournamentEvent,
	}

	public class Alert
	{
		public int m_AssociatedID;
		public int m_Quantity;
		public AlertType m_Type;
		public AlertCategory m_Category;
	}

	public static readonly int NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE = 21;
	public static readonly int NOTIFICATION_ID_FOR_GUILD_JOINED = 22;

	/// <summary>
	/// The badges a NotificationHandler makes for itself when it has none of its own.
	/// </summary>
	public GameObject m_NewNotificationPrefab;
	public GameObject m_ActionAvailableNotificationPrefab;

	private readonly List<Alert> m_Alerts = new List<Alert>();
	private readonly List<NotificationHandler> m_Handlers = new List<NotificationHandler>();
	private readonly HashSet<AlertCategory> m_ChangedCategories = new HashSet<AlertCategory>();

	public static AlertManager Get()
	{
		return Instance;
	}

	public static void Notify(int associatedID, AlertType type, AlertCategory category)
	{
		Notify(associatedID, 1, type, category);
	}

	/// <summary>
	/// Adds quantity to the alert of that ID, type and category, making it if needed.
	/// </summary>
	public static void Notify(int associatedID, int quantity, AlertType type, AlertCategory category)
	{
		AlertManager manager = Get();
		Alert alert = manager.Find(associatedID, type, category);
		if (alert == null)
		{
			alert = new Alert() { m_AssociatedID = associatedID, m_Type = type, m_Category = category };
			manager.m_Alerts.Add(alert);
		}
		alert.m_Quantity += quantity;
		manager.m_ChangedCategories.Add(category);
	}

	public static void Unnotify(int associatedID, AlertType type, AlertCategory category)
	{
		Get().ClearNotification(associatedID, type, category);
	}

	/// <summary>
	/// Something an upgrade spends has changed (currency, items, units, pets): the hero and pet
	/// badges are shown again from their alerts.
	/// </summary>
	public static void UpdateUpgradeNotifications()
	{
		AlertManager manager = Get();
		manager.m_ChangedCategories.Add(AlertCategory.Hero);
		manager.m_ChangedCategories.Add(AlertCategory.Pet);
	}

	/// <summary>
	/// The events' badges are drawn again (a summon may have moved an event's progress).
	/// </summary>
	public static void UpdateEventNotifications()
	{
		AlertManager manager = Get();
		manager.m_ChangedCategories.Add(AlertCategory.ProgressionEvent);
		manager.m_ChangedCategories.Add(AlertCategory.RaidEvent);
		manager.m_ChangedCategories.Add(AlertCategory.TournamentEvent);
	}

	public void ClearNotification(int associatedID, AlertType type, AlertCategory category, bool pushUpdate = false)
	{
		m_Alerts.RemoveAll(alert => alert.m_AssociatedID == associatedID && alert.m_Type == type && alert.m_Category == category);
		Changed(category, pushUpdate);
	}

	public void ClearNotifications(AlertType type, AlertCategory category, bool pushUpdate = false)
	{
		m_Alerts.RemoveAll(alert => alert.m_Type == type && alert.m_Category == category);
		Changed(category, pushUpdate);
	}

	/// <summary>
	/// Gives each handler of the category the category's alerts, one type at a time.
	/// </summary>
	public void PushNotificationUpdate(AlertCategory category)
	{
		m_ChangedCategories.Remove(category);
		foreach (NotificationHandler handler in m_Handlers.ToArray())
		{
			if (System.Array.IndexOf(handler.GetAssociatedCategories(), category) < 0)
			{
				continue;
			}
			foreach (AlertType type in System.Enum.GetValues(typeof(AlertType)))
			{
				handler.UpdateNotifications((int)type, (int)category, m_Alerts.FindAll(alert => alert.m_Type == type && alert.m_Category == category));
			}
		}
	}

	public void NotificationHandlerCheckIn(NotificationHandler handler)
	{
		m_Handlers.Add(handler);
		foreach (AlertCategory category in handler.GetAssociatedCategories())
		{
			PushNotificationUpdate(category);
		}
	}

	public void NotificationHandlerCheckOut(NotificationHandler handler)
	{
		m_Handlers.Remove(handler);
	}

	private Alert Find(int associatedID, AlertType type, AlertCategory category)
	{
		return m_Alerts.Find(alert => alert.m_AssociatedID == associatedID && alert.m_Type == type && alert.m_Category == category);
	}

	private void Changed(AlertCategory category, bool pushUpdate)
	{
		if (pushUpdate)
		{
			PushNotificationUpdate(category);
		}
		else
		{
			m_ChangedCategories.Add(category);
		}
	}

	private void LateUpdate()
	{
		foreach (AlertCategory category in new List<AlertCategory>(m_ChangedCategories))
		{
			PushNotificationUpdate(category);
		}
	}
}
