using UnityEngine;

/// <summary>
/// Property attribute used to specify that the inspector GUI should render the copy paste button.
/// </summary>
public class CopyPasteAttribute : PropertyAttribute
{
    /// <summary>
    /// Carries no settings; marking a field with it is the whole signal.
    /// </summary>
    public CopyPasteAttribute()
    {
    }
}
