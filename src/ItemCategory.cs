/// <summary>
/// Values skip 1, 7 and 21; stored ints must match these numbers, not positions.
/// </summary>
public enum ItemCategory
{
    NONE = 0,
    Pack = 2,
    Unit = 3,
    SummonKey = 4,
    Key = 5,
    UnitKey = 6,
    Craft = 8,
    UnitExpItem = 9,
    GiveCurrency = 10,
    UnitPiece = 11,
    SpiritPet = 12,
    awakeGem = 13,
    petEgg = 14,
    giveItem = 15,
    PvPPoint = 16,
    PvPChest = 17,
    staminaItem = 18,
    Xp = 19,
    Plans = 20,
    Dice = 22,
    KeyDust = 23,
    GuildGift = 24,
    Event_Tracked_Item = 25,
    MultipurposeItem = 26,
    DoNothing = 27,
    RaidEventBoost = 28,
    // Other names the event menus use for three of the categories above.
    Currency = GiveCurrency,
    unit = Unit,
    pet = SpiritPet,
}
