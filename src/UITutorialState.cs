/// <summary>
/// Tutorial UI state: unset, enabled or disabled, with None as zero.
/// </summary>
public enum UITutorialState
{
    None = 0,
    Enabled = 1,
    Disabled = 2,
}
