/// <summary>
/// Mask kinds with None as -1, so the enum's default value 0 is Dark.
/// </summary>
public enum SoWMaskType
{
    None = -1,
    Dark = 0,
    Mirror = 1,
    Elemental = 2,
    Wyld = 3,
}
