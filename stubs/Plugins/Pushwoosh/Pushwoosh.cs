// Stand-in for the Pushwoosh push notification SDK's components (Pushwoosh and its platform
// variants PushNotificationsAndroid / PushNotificationsIOS): they keep whether the device is
// registered for push notifications; nothing reaches a push service.
using UnityEngine;

public class Pushwoosh : MonoBehaviour
{
    public bool IsRegistered { get; private set; }

    public void RegisterForPushNotifications()
    {
        IsRegistered = true;
    }

    public void UnregisterForPushNotifications()
    {
        IsRegistered = false;
    }
}

public class PushNotificationsAndroid : Pushwoosh
{
}

public class PushNotificationsIOS : Pushwoosh
{
}
