/// <summary>
/// Stat identifiers whose values don't follow declaration order: variants such as unbuffed, base
/// and rating take 21 to 26, and flatValue and fractionValue take 100 and 101, so stored ints must
/// match these numbers.
/// </summary>
public enum StatType
{
    none = 0,
    maxHp = 1,
    maxHpBase = 26,
    speed = 2,
    damage = 3,
    defense = 4,
    defenseUnbuffed = 21,
    crit = 5,
    critDamage = 6,
    level = 7,
    attackPower = 8,
    attackPowerUnbuffed = 22,
    defensePower = 9,
    defenseRating = 25,
    willPower = 10,
    willPowerUnbuffed = 23,
    power = 11,
    hp = 12,
    shield = 13,
    result = 14,
    skillPower = 15,
    skillPowerUnbuffed = 24,
    raceBonus = 16,
    raceDefense = 17,
    affinityBonus = 18,
    affinityDefense = 19,
    evasion = 20,
    flatValue = 100,
    fractionValue = 101,
}
