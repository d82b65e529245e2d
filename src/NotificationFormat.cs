/// <summary>
/// Delivery format for notifications: none, local or push.
/// </summary>
public enum NotificationFormat
{
    None = 0,
    Local = 1,
    Push = 2,
}
