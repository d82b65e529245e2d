using System;

/// <summary>
/// The orders the pet list can be sorted in (submenu_Pets' sort button goes through them), each
/// with its button text; ties fall back to the newest first (the highest pet ID).
/// </summary>
public static class PetSorting
{
	public class SortingMethod
	{
		public Comparison<Pet> comparison;
		private string m_ButtonTextTerm;

		public SortingMethod(Comparison<Pet> comparison, string buttonTextTerm)
		{
			this.comparison = comparison;
			m_ButtonTextTerm = buttonTextTerm;
		}

		public string localizedButtonText
		{
			get { return LocUtil.Localize(m_ButtonTextTerm); }
		}
	}

	public static readonly Comparison<Pet> CompareByNewest = (x, y) => y.petID.CompareTo(x.petID);

	/// <summary>
	/// Highest level first.
	/// </summary>
	public static readonly Comparison<Pet> CompareByLevel = (x, y) => Then(y.level.CompareTo(x.level), x, y);

	/// <summary>
	/// Rarest first.
	/// </summary>
	public static readonly Comparison<Pet> CompareByRarity = (x, y) => Then(GSCharacter.rarityNumberForName(y.rarity).CompareTo(GSCharacter.rarityNumberForName(x.rarity)), x, y);

	/// <summary>
	/// By race name.
	/// </summary>
	public static readonly Comparison<Pet> CompareByRace = (x, y) => Then(string.CompareOrdinal(x.race, y.race), x, y);

	/// <summary>
	/// Equipped pets first.
	/// </summary>
	public static readonly Comparison<Pet> CompareByEquipped = (x, y) => Then((y.unitID != 0).CompareTo(x.unitID != 0), x, y);

	private static int Then(int order, Pet x, Pet y)
	{
		return order != 0 ? order : CompareByNewest(x, y);
	}
}
