/// <summary>
/// Trigger kinds for receiving a hit or a buff; none is 2, not the zero default.
/// </summary>
public enum getHitTriggerType
{
    getHit = 0,
    getBuff = 1,
    none = 2,
}
