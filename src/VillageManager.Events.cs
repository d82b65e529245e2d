/// <summary>
/// The village's tracker row: a badge for each running event of the schedule (and the daily goals
/// and big brawl badges), built once the intro tutorial's end state calls SetReadyToTrack, or on entering
/// the village when no tutorial runs.
/// </summary>
public partial class VillageManager
{
	public TrackingBadgeListController m_TrackingBadgeList;
}
