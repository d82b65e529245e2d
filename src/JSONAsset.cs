/// <summary>
/// Holds JSON text together with a downloaded flag and a version number.
/// </summary>
public struct JSONAsset
{
    public string json;
    public bool downloaded;
    public int version;
}
