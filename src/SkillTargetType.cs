/// <summary>
/// Who a skill may target: allies, enemies, the caster, anyone, or exclusive variants.
/// </summary>
public enum SkillTargetType
{
    None = 0,
    Allies = 1,
    Enemies = 2,
    Caster = 3,
    Any = 4,
    AlliesExclusive = 5,
    AnyExclusive = 6,
}
