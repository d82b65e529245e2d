/// <summary>
/// An item as a battle hands it out: its category says what it is, numbered as GSItem.category.
/// </summary>
public class BattleInventoryItem
{
	public enum Category
	{
		/// <summary>
		/// A hero: the item's first attribute names the hero's class.
		/// </summary>
		Hero = (int)ItemCategory.Unit,
	}
}
