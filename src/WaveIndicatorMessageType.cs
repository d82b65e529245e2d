/// <summary>
/// Message kinds for the wave indicator: fight (0) or wave (1).
/// </summary>
public enum WaveIndicatorMessageType
{
    Fight = 0,
    Wave = 1,
}
