using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows "new" and "action available" badges for its alert categories. In ID-based mode it counts
/// only alerts whose associated ID matches its own.
/// </summary>
public class NotificationHandler : MonoBehaviour
{
    [SerializeField]
    private bool m_IDBasedHandler = false;
    [SerializeField]
    private GameObject m_CustomNewNotification = null;
    [SerializeField]
    private GameObject m_CustomActionAvailableNotification = null;

    private GameObject m_NewNotification = null;
    private GameObject m_ActionAvailableNotification = null;

    [SerializeField]
    private AlertManager.AlertCategory[] m_AssociatedCategories = new AlertManager.AlertCategory[] { };
    [SerializeField]
    private AlertManager.AlertType[] m_IgnoredTypes = new AlertManager.AlertType[] { };

    [SerializeField]
    private Vector2 m_NewNotificationOffset = Vector2.zero;
    [SerializeField]
    private Vector2 m_ActionAvailableNotificationOffset = Vector2.zero;

    [System.NonSerialized]
    public int m_AssociatedID = -1;

    /// <summary>
    /// Indexed as [type, category]. It starts empty and is sized in Start, so UpdateNotifications
    /// must not run before Start.
    /// </summary>
    private int[,] m_NotificationCounts = new int[,] { };

    /// <summary>
    /// Set the id associated with the notification handlers in the hierarchy in a gameobject ONLY if they are id based handlers.
    /// </summary>
    /// <param name="gameObject">The game object that contains notification handler components in its hierarchy.</param>
    /// <param name="associatedID">The associated notification id for the notification handlers.</param>
    public static void SetAssociatedID(GameObject gameObject, AlertManager.AlertCategory category, int associatedID)
    {
        NotificationHandler[] notificationHandlers = gameObject.GetComponentsInChildren<NotificationHandler>(true);
        for (int i = 0; i < notificationHandlers.Length; ++i)
        {
            if (!notificationHandlers[i].m_IDBasedHandler)
            {
                continue;
            }

            bool categoryFound = false;
            for (int j = 0; j < notificationHandlers[i].m_AssociatedCategories.Length; ++j)
            {
                // The matching ID is set only on handlers that already list this category.
                categoryFound = categoryFound || notificationHandlers[i].m_AssociatedCategories[j] == category;
            }

            if (!categoryFound)
            {
                continue;
            }

            notificationHandlers[i].m_AssociatedID = associatedID;

            if (AlertManager.Get() != null)
            {
                foreach (AlertManager.AlertCategory alertCategory in notificationHandlers[i].m_AssociatedCategories)
                {
                    // Pushing an update for each category makes the badges recount with the new ID
                    // right away.
                    AlertManager.Get().PushNotificationUpdate(alertCategory);
                }
            }
        }
    }

    /// <summary>
    /// Set the category associated with the notification handlers in the hierarchy in a gameobject 
    /// </summary>
    /// <param name="gameObject">The game object that contains notification handler components in its hierarchy.</param>
    /// <param name="category">The the category the notification handler needs to respond to.</param>
    public static void SetAssociatedCategory(GameObject gameObject, AlertManager.AlertCategory[] category)
    {
        NotificationHandler[] notificationHandlers = gameObject.GetComponentsInChildren<NotificationHandler>(true);
        for (int i = 0; i < notificationHandlers.Length; ++i)
        {
            // Every handler shares the same array instance that was passed in.
            notificationHandlers[i].m_AssociatedCategories = category;

            if (AlertManager.Get() != null)
            {
                foreach (AlertManager.AlertCategory alertCategory in notificationHandlers[i].m_AssociatedCategories)
                {
                    AlertManager.Get().PushNotificationUpdate(alertCategory);
                }
            }
        }
    }

    /// <summary>
    /// Set the id associated with the notification handlers in the hierarchy in a gameobject ONLY if they are id based handlers.
    /// </summary>
    /// <param name="gameObject">The game object that contains notification handler components in its hierarchy.</param>
    /// <param name="associatedID">The associated notification id for the notification handlers.</param>
    public static void SetAssociatedID(GameObject gameObject, int associatedID)
    {
        NotificationHandler[] notificationHandlers = gameObject.GetComponentsInChildren<NotificationHandler>(true);
        for (int i = 0; i < notificationHandlers.Length; ++i)
        {
            if (!notificationHandlers[i].m_IDBasedHandler)
            {
                continue;
            }

            notificationHandlers[i].m_AssociatedID = associatedID;

            if (AlertManager.Get() != null)
            {
                foreach (AlertManager.AlertCategory alertCategory in notificationHandlers[i].m_AssociatedCategories)
                {
                    AlertManager.Get().PushNotificationUpdate(alertCategory);
                }
            }
        }
    }

    /// <summary>
    /// Hides all the notification objects on the notification handlers in the provided game object hierarchy. This is used to
    /// clear the notifications briefly before they are requeried.
    /// </summary>
    /// <param name="gameObject">The game object that contains notification handler components in its hierarchy.</param>
    public static void HideNotificationObjects(GameObject gameObject)
    {
        if (gameObject == null)
        {
            return;
        }

        NotificationHandler[] notificationHandlers = gameObject.GetComponentsInChildren<NotificationHandler>(true);
        for (int i = 0; i < notificationHandlers.Length; ++i)
        {
            notificationHandlers[i].HideNotificationObjects();
        }
    }

    public int GetAssociatedID()
    {
        return m_AssociatedID;
    }

    public AlertManager.AlertCategory[] GetAssociatedCategories()
    {
        return m_AssociatedCategories;
    }

    public void ButtonClearNewNotifications()
    {
        if (AlertManager.Get() == null)
        {
            return;
        }

        // An ID below 0 means no ID has been set yet.
        if (m_IDBasedHandler && m_AssociatedID < 0)
        {
            Debug.LogError("NotificationHandler.ClearNewNotification: Failed to clear new notification because no associated id has been set.", this);
            return;
        }

        if (m_AssociatedCategories.Length <= 0)
        {
            Debug.LogError("NotificationHandler.ClearNewNotification: Failed to clear new notification because no associated categories have been set.", this);
            return;
        }

        if (m_IDBasedHandler)
        {
            foreach (AlertManager.AlertCategory category in m_AssociatedCategories)
            {
                AlertManager.Get().ClearNotification(m_AssociatedID, AlertManager.AlertType.New, category, true);
            }
        }
        else
        {
            foreach (AlertManager.AlertCategory category in m_AssociatedCategories)
            {
                AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, category, true);
            }
        }
    }

    /// <summary>
    /// Updates the internal notification counts and display after an alert manager notification refresh.
    /// </summary>
    /// <param name="notificationTypeIndex">The type index to set a count for.</param>
    /// <param name="notificationCategoryIndex">The category index to set a count for.</param>
    /// <param name="activeNotifications">The active notifications that match the provided type and category.</param>
    public void UpdateNotifications(int notificationTypeIndex, int notificationCategoryIndex, List<AlertManager.Alert> activeNotifications)
    {
        foreach (AlertManager.AlertType ignoredType in m_IgnoredTypes)
        {
            // An ignored type leaves its stored count as it was, and the display is not refreshed.
            if (notificationTypeIndex == (int)ignoredType)
            {
                return;
            }
        }

        int count = 0;
        foreach (AlertManager.Alert alert in activeNotifications)
        {
            if (!m_IDBasedHandler || m_AssociatedID == alert.m_AssociatedID)
            {
                // Counts are summed by quantity, not by the number of alerts.
                count += alert.m_Quantity;
            }
        }

        m_NotificationCounts[notificationTypeIndex, notificationCategoryIndex] = count;
        DisplayNotifications();
    }

    public void HideNotificationObjects()
    {
        if (m_NewNotification != null)
        {
            m_NewNotification.SetActive(false);
        }

        if (m_ActionAvailableNotification != null)
        {
            m_ActionAvailableNotification.SetActive(false);
        }
    }

    /// <summary>
    /// Get the current number of notification of a given type across all categories.
    /// </summary>
    /// <param name="typeIndex">The index of the type to count the notifications of.</param>
    /// <returns>Count of the notifications in all categories of a specific type.</returns>
    private int GetNotificationCount(int typeIndex)
    {
        int count = 0;
        for (int i = 0; i < m_NotificationCounts.GetLength(1); ++i)
        {
            count += m_NotificationCounts[typeIndex, i];
        }

        return count;
    }

    /// <summary>
    /// Displays notifications based on which relevant notifications are active.
    /// </summary>
    private void DisplayNotifications()
    {
        int newCount = GetNotificationCount((int)AlertManager.AlertType.New);
        int actionAvailableCount = GetNotificationCount((int)AlertManager.AlertType.ActionAvailable);

        if (m_NewNotification != null)
        {
            m_NewNotification.SetActive(newCount > 0);

            if (m_CustomNewNotification == null)
            {
                // Only the default badges from the prefabs get a number written into them; custom
                // badges are only shown or hidden.
                m_NewNotification.GetComponentInChildren<Text>(true).text = newCount.ToString();
            }
        }

        if (m_ActionAvailableNotification != null)
        {
            // The "new" badge takes priority: the action badge appears only when there is nothing
            // new, or when there is no "new" badge at all.
            m_ActionAvailableNotification.SetActive(actionAvailableCount > 0 && (newCount <= 0 || m_NewNotification == null));

            if (m_CustomActionAvailableNotification == null)
            {
                m_ActionAvailableNotification.GetComponentInChildren<Text>(true).text = actionAvailableCount.ToString();
            }
        }
    }

    private void Awake()
    {
        if (m_CustomNewNotification != null)
        {
            m_CustomNewNotification.SetActive(false);
        }

        if (m_CustomActionAvailableNotification != null)
        {
            m_CustomActionAvailableNotification.SetActive(false);
        }
    }

    /// <summary>
    /// Do some initialization of the notification counts array, also instantiate the notifications using the provided prefabs.
    /// </summary>
    private void Start()
    {        
        int typeCount = System.Enum.GetValues(typeof(AlertManager.AlertType)).Length;
        int categoryCount = System.Enum.GetValues(typeof(AlertManager.AlertCategory)).Length;

        m_NotificationCounts = new int[typeCount, categoryCount];
        for (int i = 0; i < typeCount; ++i)
        {
            for (int j = 0; j < categoryCount; ++j)
            {
                m_NotificationCounts[i, j] = 0;
            }
        }

        // Prefab badges are made only when neither custom badge is set. If just one is set, the
        // other badge stays null.
        if (m_CustomNewNotification == null && m_CustomActionAvailableNotification == null)
        {
            // AlertManager must exist at Start; unlike the other uses in this class, these calls
            // are not guarded against null.
            m_NewNotification = GameObject.Instantiate(AlertManager.Get().m_NewNotificationPrefab);
            RectTransform newNotificationRTransform = m_NewNotification.GetComponent<RectTransform>();
            m_NewNotification.transform.SetParent(transform, false);
            newNotificationRTransform.anchoredPosition += m_NewNotificationOffset;
            m_NewNotification.SetActive(false);
            
            m_ActionAvailableNotification = GameObject.Instantiate(AlertManager.Get().m_ActionAvailableNotificationPrefab);
            newNotificationRTransform = m_ActionAvailableNotification.GetComponent<RectTransform>();
            m_ActionAvailableNotification.transform.SetParent(transform, false);
            newNotificationRTransform.anchoredPosition += m_ActionAvailableNotificationOffset;
            m_ActionAvailableNotification.SetActive(false);
        }
        else
        {
            m_NewNotification = m_CustomNewNotification;
            m_ActionAvailableNotification = m_CustomActionAvailableNotification;
        }

        AlertManager.Get().NotificationHandlerCheckIn(this);
    }

    private void OnDestroy()
    {
        if (AlertManager.Get() != null)
        {
            AlertManager.Get().NotificationHandlerCheckOut(this);
        }
    }
}
