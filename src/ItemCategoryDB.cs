/// <summary>
/// Item categories that only the client makes up, for rewards that are not items of the item
/// table: a side quest's experience shows in a reward list as an item of category ExperienceEvent,
/// drawn as experience (ItemCategory.Xp).
/// </summary>
public static class ItemCategoryDB
{
    public enum ItemCategories
    {
        ExperienceEvent = ItemCategory.Xp,
    }
}
