/// <summary>
/// Kinds of tracking events, from session start and end through signal registration and
/// configuration.
/// </summary>
public enum TrackingEventType
{
    SESSION_START = 0,
    SESSION_END = 1,
    USER_ATTR = 2,
    BUY_IN = 3,
    EVENT = 4,
    SIGNAL_REGISTER = 5,
    SIGNAL_CONFIG = 6,
}
