using System.Collections.Generic;
using ServerObjects;
using static DB.SideQuestDB;

/// <summary>
/// The analytics calls of the battles, side quests, hero experience and guild gifts (see
/// AnalyticsManager.cs): each is recorded as an event with the values the call names.
/// </summary>
public partial class AnalyticsManager
{
	/// <summary>
	/// A battle started with these heroes: mode "pvp" or "tournament" against opponentID, or a side
	/// quest's battle.
	/// </summary>
	public void DoBattleStart(ServerObj_Response response, DB.SideQuestDB.SideQuest sideQuest, string mode, int opponentID, List<int> unitIDs, int battleID)
	{
		Add("battle_start", "mode", mode, "battle_id", response != null && response.battleID != 0 ? response.battleID : battleID, "pvp_id", response != null ? response.pvpID : 0,
			"opponent_id", opponentID, "units", unitIDs == null ? string.Empty : string.Join(",", unitIDs), "side_quest", sideQuest != null);
	}

	/// <summary>
	/// A battle ended; response is the battle-over answer (null when the battle ended without one).
	/// </summary>
	public void DoBattleEnd(ServerObj_Response response, bool win)
	{
		Add("battle_end", "win", win, "battle_id", response != null ? response.battleID : 0, "answered", response != null && response.success);
	}

	public void DoSideQuestStart(UserSideQuest sideQuest, List<int> unitIDs)
	{
		Add("side_quest_start", "side_quest_id", sideQuest != null ? sideQuest.sideQuestID : 0, "slot", sideQuest != null ? sideQuest.slot : 0,
			"units", unitIDs == null ? string.Empty : string.Join(",", unitIDs));
	}

	public void DoSideQuestEnd(UserSideQuest sideQuest)
	{
		Add("side_quest_end", "side_quest_id", sideQuest != null ? sideQuest.sideQuestID : 0, "won", sideQuest != null && sideQuest.won != 0);
	}

	/// <summary>
	/// A hero's battle experience was multiplied (mult) by the server.
	/// </summary>
	public void DieHeroXPApplied(Character unit, int exp, float mult, int battleID)
	{
		Add("hero_xp_applied", "unit_id", unit != null ? unit.unitID : 0, "exp", exp, "multiplier", mult, "battle_id", battleID);
	}

	public void GuildDonate(DonationData donation)
	{
		Add("guild_donate", "item_id", donation.itemID, "quantity", donation.quantity, "points", donation.points, "chest_added", donation.chestAdded);
	}

	public void GuildRewardCollected(GuildInfo guild)
	{
		Add("guild_reward_collected", "guild_id", guild != null ? guild.guildID : 0);
	}
}
