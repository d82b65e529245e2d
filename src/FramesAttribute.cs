using UnityEngine;

/// <summary>
/// Marks a time field (in seconds) to be shown and edited as a number of frames in the inspector.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class FramesAttribute : PropertyAttribute
{
}
