/// <summary>
/// Hero availability states, numbered consecutively from None (0) to Invalid (7).
/// </summary>
public enum HeroState
{
    None = 0,
    New = 1,
    ComingSoon = 2,
    LimitedTime = 3,
    Locked = 4,
    InKeys = 5,
    Hidden = 6,
    Invalid = 7,
}
