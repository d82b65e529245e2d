/// <summary>
/// Which part of a name a segment fills; body is 2, after suffix.
/// </summary>
public enum NameSegment
{
    prefix = 0,
    suffix = 1,
    body = 2,
}
