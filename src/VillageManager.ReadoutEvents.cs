/// <summary>
/// The top bar for an event's menus: the readout category names whose readouts the bar is for
/// (an event's, or the default).
/// </summary>
public partial class VillageManager
{
	/// <summary>
	/// Both categories the menus use show the same readouts, so the bar is set as without one.
	/// </summary>
	public void SetTopVisible(bool stamina, bool accessories, bool coins, bool diamonds, bool gear, bool quests, bool relicHunt, bool re, bool speedUp, bool timer, ReadoutEvent.ReadoutCategory readoutCategory)
	{
		SetTopVisible(stamina, accessories, coins, diamonds, gear, quests, relicHunt, re, speedUp, timer);
	}
}
