/*
 * Shows the end-of-battle result screen for PVP and tournament battles. Each of the two entry
 * points fills trophy, rank and reward data, then hands off to a shared routine. That routine
 * fills the player and opponent panels, adds item rewards and plays a spawn animation sized to the
 * number of reward slots used. Slots are handed out in order by a shared counter, and that same
 * counter later picks the matching despawn animation. Final trophy and rank numbers appear only
 * when UpdateValuesEvent runs; before that the panels show starting trophies and empty rank text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

// PURPOSE: Based on RewardSequencePVP but with new reward display.
public partial class RewardSequencePVP2 : MonoBehaviour
{
	/// <summary>
	/// Groups the three UI pieces of one reward display; slots are filled in the order
	/// GetRewardSlot hands them out.
	/// </summary>
	[Serializable]
	public struct RewardSlot
	{
		public SpriteSwapper m_RewardImage;
		public Text m_QuantityText;
		public Text m_RewardText;
	}
	public RewardSlot m_RewardSlot1 = default(RewardSlot);
	public RewardSlot m_RewardSlot2 = default(RewardSlot);
	public RewardSlot m_RewardSlot3 = default(RewardSlot);

	// Static because there's no instance at init time.
	private static int[] m_BattleEndItems = null;
	/// <summary>
	/// Parses the JSON array of battle-end item IDs from the game properties on first access and
	/// caches it for every later read, including the static helpers below.
	/// </summary>
	private static int[] BattleEndItems
	{
		get
		{
			if(m_BattleEndItems == null)
			{
				string itemIDsJson = GSProperties.ByIdAsString("pvp battle end items");
				m_BattleEndItems = JsonConvert.DeserializeObject<int[]>(itemIDsJson);
			}
			return m_BattleEndItems;
		}
	}

	// UI text
	public Text m_PlayerNameText = null;
	public Text m_PlayerGuildNameText = null;
	public SpriteSwapper m_PlayerTrophyIcon = null;
	public Text m_PlayerTrophyText = null;
	public Text m_PlayerTrophyChangeText = null;
	public Text m_PlayerRankText = null;
	public Text m_PlayerRankChangeText = null;

	public GameObject m_PlayerRankUpArrow = null;
	public GameObject m_PlayerRankDownArrow = null;

	public Text m_OpponentNameText = null;
	public Text m_OpponentGuildNameText = null;
	public SpriteSwapper m_OpponentTrophyIcon = null;
	public Text m_OpponentTrophyText = null;
	public Text m_OpponentRankLabel = null;
	public Text m_OpponentRankText = null;
	public Text m_OpponentRankChangeText = null;

	public GameObject m_OpponentRankUpArrow = null;
	public GameObject m_OpponentRankDownArrow = null;

	public UIAnimationSequence m_VictorySpawnSequence = null;
	public UIAnimationSequence m_VictorySpawn1Sequence = null;
	public UIAnimationSequence m_VictorySpawn2Sequence = null;
	public UIAnimationSequence m_VictorySpawn3Sequence = null;	
	public UIAnimationSequence m_VictoryDespawnSequence = null;
	public UIAnimationSequence m_VictoryDespawn1Sequence = null;
	public UIAnimationSequence m_VictoryDespawn2Sequence = null;
	public UIAnimationSequence m_VictoryDespawn3Sequence = null;
	public UIAnimationSequence m_DefeatSpawnSequence = null;
	public UIAnimationSequence m_DefeatSpawn1Sequence = null;
	public UIAnimationSequence m_DefeatSpawn2Sequence = null;
	public UIAnimationSequence m_DefeatSpawn3Sequence = null;
	public UIAnimationSequence m_DefeatDespawnSequence = null;
	public UIAnimationSequence m_DefeatDespawn1Sequence = null;
	public UIAnimationSequence m_DefeatDespawn2Sequence = null;
	public UIAnimationSequence m_DefeatDespawn3Sequence = null;

	public GameObject m_OkayButton = null;

	[Header("Events")]
	[SerializeField] private GameObject m_ProgressionEventTrackerPrefab;
	[SerializeField] private RectTransform m_ProgressionEventTrackerParent;
	private submenu_SummonerProgressionTracker m_ProgressionEventTracker;

	/// <summary>
	/// Values set by the entry points and shown later by UpdateValuesEvent; a negative rank delta
	/// means the rank number fell and drives the up arrow.
	/// </summary>
	private int m_PlayerTrophies = 0;
	private int m_PlayerTrophyDelta = 0;
	private int m_PlayerRank = 0;
	private int m_PlayerRankDelta = 0;
	private int m_OpponentRank = 0;
	private int m_OpponentRankDelta = 0;

	private bool m_Victory = false;
	/// <summary>
	/// Number of reward slots handed out so far; picks the spawn and despawn variant, and values
	/// outside 1 to 3 play the plain variant.
	/// </summary>
	private int m_BattleEndRewardCount = 0;
	/// <summary>
	/// Set by the first Okay press so that a later press ends the sequence.
	/// </summary>
	private bool m_OkayPressed = false;

	private static readonly int[] BATTLE_END_ITEM_REWARDS = new int[] { 500000 /*my pvp tokens*/, 500011 /*event tokens*/ };

	/// <summary>
	/// PVP entry point. Trophies are the current user's count minus the count saved at battle
	/// start, e.g. 1220 now and 1200 at start gives +20. Ranks come from the brawl's record for
	/// each user; when a user isn't found, the starting rank is kept with no change.
	/// </summary>
	public void PlaySequence(ServerObjects.ServerObj_Response respObj, Brawl brawl, bool playerWin)
	{
		m_PlayerTrophies = BlitzHelper.currentUser.pvpTrophies;
		m_PlayerTrophyDelta = BlitzHelper.currentUser.pvpTrophies - BattleInitData.playerTrophies;

		BrawlUser playerBrawlUser = brawl.UserByID(BlitzHelper.currentUser.ID);
		if (playerBrawlUser != null)
		{
			m_PlayerRank = playerBrawlUser.rank;
			m_PlayerRankDelta = playerBrawlUser.rank - BattleInitData.playerBrawlRank;
		}
		else
		{
			m_PlayerRank = BattleInitData.playerBrawlRank;
			m_PlayerRankDelta = 0;
		}

		BrawlUser opponentBrawlUser = brawl.UserByID(BattleInitData.pvpOpponentData.userID);
		if (opponentBrawlUser != null)
		{
			m_OpponentRank = opponentBrawlUser.rank;
			m_OpponentRankDelta = opponentBrawlUser.rank - BattleInitData.opponentBrawlRank;
		}
		else
		{
			m_OpponentRank = BattleInitData.opponentBrawlRank;
			m_OpponentRankDelta = 0;
		}

		// 3rd reward slot is guaranteed for PVP always
		if (BattleManager.Instance().defeatedEnemies.Count > 0)
		{
			// Only the quantity text is set here; the slot's image and label keep their scene
			// values. With no defeated enemies this is skipped and no slot is used.
			LocUtil.AssignText(GetRewardSlot().m_QuantityText, GameUtil.FormatNumber(BattleManager.Instance().defeatedEnemies.Count));
		}

		// PVP shows the personal trophy icon on both panels, while the tournament path shows the
		// guild icon.
		m_PlayerTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(false), false);
		m_OpponentTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(false), false);
		PlaySequenceInternal(respObj, playerWin);
	}

	/// <summary>
	/// Tournament entry point. It starts from the battle-start values, zero change and an opponent
	/// rank of 0. It overwrites them from the tournament result only when the response has one and
	/// no error code. Example: rank 12 at start and 9 after gives a rank delta of -3.
	/// </summary>
	public void PlayTournamentSequence(ServerObjects.ServerObj_Response respObj, bool playerWin)
	{
		m_PlayerTrophies = BattleInitData.playerTrophies;
		m_PlayerTrophyDelta = 0;
		m_PlayerRank = BattleInitData.playerBrawlRank;
		m_PlayerRankDelta = 0;
		m_OpponentRank = 0;
		m_OpponentRankDelta = 0;

		if (respObj.tournamentEvent != null && respObj.errorCode == 0)
		{
			m_PlayerTrophies = respObj.tournamentEvent.personalTrophies;
			m_PlayerTrophyDelta = respObj.tournamentEvent.personalTrophies - BattleInitData.playerTrophies;
			m_PlayerRank = respObj.tournamentEvent.personalRank;
			m_PlayerRankDelta = respObj.tournamentEvent.personalRank - BattleInitData.playerBrawlRank;
			m_OpponentRank = respObj.tournamentEvent.opponentRank;

			// 1st reward slot is guaranteed for tournaments only, it's the trophy reward
			if (respObj.tournamentEvent.guildTrophiesChange != 0)
			{
				// Skipped when guild trophies didn't change, so no slot is spent on a zero reward.
				RewardSlot rewardSlot = GetRewardSlot();
				LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(respObj.tournamentEvent.guildTrophiesChange));
				rewardSlot.m_RewardImage.SetSprite(UI.Util.GetPVPTrophyIcon(isGuildTrophy: true), false);
				rewardSlot.m_RewardText.text = LocUtil.Localize("TXT_UI_Village_Guild");
			}
		}

		// 2nd reward slot is from battle end server response
		if (respObj.curAdded != null)
		{
			// Only the first currency entry fills a slot, because the break ends the loop after
			// one pass.
			for (int curAddedIdx = 0; curAddedIdx < respObj.curAdded.Length; curAddedIdx++)
			{
				ServerObjects.currAddedObj currAdded = respObj.curAdded[curAddedIdx];
				RewardSlot rewardSlot = GetRewardSlot();
				LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(currAdded.amount));
				rewardSlot.m_RewardImage.SetSprite(UI.Util.GetCurrencyIconPath(currAdded.currencyType), false);
			   break;
			}
		}

		m_PlayerTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(isGuildTrophy: true), false);
		m_OpponentTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(isGuildTrophy: true), false);
		PlaySequenceInternal(respObj, playerWin);
	}

	/// <summary>
	/// Shared tail of both entry points: activates and scales the canvas, fills both panels with
	/// starting values, adds item-reward slots and plays the spawn variant. It must run after the
	/// entry point's own GetRewardSlot calls, because the slot count read by the switch includes
	/// them.
	/// </summary>
	private void PlaySequenceInternal(ServerObjects.ServerObj_Response respObj, bool playerWin)
	{
		gameObject.SetActive(true);
		Core.Util.ScaleWorldCanvasToViewport(GetComponent<Canvas>(), Camera.main, true);

		m_Victory = playerWin;

		LocUtil.AssignText(m_PlayerNameText, GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername()));
		LocUtil.AssignText(m_PlayerGuildNameText, Core.Str.EMPTY);
		// Starting trophies are shown here; UpdateValuesEvent later swaps in the final count and
		// fills the empty change texts.
		LocUtil.AssignText(m_PlayerTrophyText, BattleInitData.playerTrophies.ToString());
		LocUtil.AssignText(m_PlayerTrophyChangeText, Core.Str.EMPTY);
		LocUtil.AssignText(m_PlayerRankText, Core.Str.EMPTY);
		LocUtil.AssignText(m_PlayerRankChangeText, Core.Str.EMPTY);
		// Colours are set now for text filled later. For the player a rank change of zero or less
		// is green; for the opponent only a strictly negative change is green.
		m_PlayerRankChangeText.color = m_PlayerRankDelta <= 0 ? ColorConstants.pvpVictoryGreen : ColorConstants.pvpDefeatRed;
		m_PlayerTrophyChangeText.color = m_PlayerTrophyDelta >= 0 ? ColorConstants.pvpVictoryGreen : ColorConstants.pvpDefeatRed;
		m_PlayerRankUpArrow.SetActive(false);
		m_PlayerRankDownArrow.SetActive(false);

		// An empty opponent name falls back to the localized unknown-user text.
		LocUtil.AssignText(m_OpponentNameText, Core.Str.IsEmpty(BattleInitData.pvpOpponentData.username) ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(BattleInitData.pvpOpponentData.username));
		LocUtil.AssignText(m_OpponentGuildNameText, Core.Str.EMPTY);
		LocUtil.AssignText(m_OpponentTrophyText, BattleInitData.pvpOpponentData.numTrophies.ToString());
		LocUtil.AssignText(m_OpponentRankText, Core.Str.EMPTY);
		m_OpponentRankChangeText.color = m_OpponentRankDelta < 0 ? ColorConstants.pvpVictoryGreen : ColorConstants.pvpDefeatRed;
		LocUtil.AssignText(m_OpponentRankChangeText, Core.Str.EMPTY);
		m_OpponentRankUpArrow.SetActive(false);
		m_OpponentRankDownArrow.SetActive(false);

		// Item rewards
		if (respObj.itemsAdded != null)
		{
			// Each added item is matched against the battle-end list. A match that is also found
			// in the item database takes the next reward slot, and the break stops checking the
			// list, so one item fills at most one slot. Items outside the list are not shown here.
			for (int itemIdx = 0; itemIdx < respObj.itemsAdded.Length; itemIdx++)
			{
				for (int rewardIdx = 0; rewardIdx < BattleEndItems.Length; rewardIdx++)
				{
					if (respObj.itemsAdded[itemIdx].itemID == BattleEndItems[rewardIdx])
					{
						GSItem item = DB.ItemDB.GetItem(respObj.itemsAdded[itemIdx].itemID);
						if (item != null)
						{
							RewardSlot rewardSlot = GetRewardSlot();
							LocUtil.AssignText(rewardSlot.m_QuantityText, GameUtil.FormatNumber(respObj.itemsAdded[itemIdx].quantity));
							rewardSlot.m_RewardImage.SetSprite(item.img, false);
							break; // Battle end only has one item reward right now (per win/loss)
						}
					}
				}
			}
		}

		// The slot count picks the spawn variant. For example, a tournament with a guild trophy
		// change and one currency entry reaches 2 and plays the two-slot sequence.
		if (m_Victory)
		{
			switch (m_BattleEndRewardCount)
			{
				case 3:
					m_VictorySpawn3Sequence.Play();
					break;
				case 2:
					m_VictorySpawn2Sequence.Play();
					break;
				case 1:
					m_VictorySpawn1Sequence.Play();
					break;
				default:
					m_VictorySpawnSequence.Play();
					break;
			}
		}
		else
		{
			switch (m_BattleEndRewardCount)
			{
				case 3:
					m_DefeatSpawn3Sequence.Play();
					break;
				case 2:
					m_DefeatSpawn2Sequence.Play();
					break;
				case 1:
					m_DefeatSpawn1Sequence.Play();
					break;
				default:
					m_DefeatSpawnSequence.Play();
					break;
			}
		}

		m_OkayButton.SetActive(true);

		// Runs after the spawn animation starts; any tracker it creates stays hidden until
		// ShowProgressionEventTracker is called.
		SetupProgressionEventTracker(respObj);
	}

	/// <summary>
	/// Advances the shared slot counter and returns slots 1, 2 and 3 in order; a fourth or later
	/// call returns slot 3 again. The returned struct is a copy, but its fields hold the same
	/// component references, so text changes made through it show on screen.
	/// </summary>
	private RewardSlot GetRewardSlot()
	{
		m_BattleEndRewardCount++;
		switch (m_BattleEndRewardCount)
		{
			case 1:
				return m_RewardSlot1;
			case 2:
				return m_RewardSlot2;
			default:
				return m_RewardSlot3;
		}
	}

	/// <summary>
	/// Reports whether an item ID is in the battle-end list, reading it through the lazy property
	/// so the list loads on first use.
	/// </summary>
	public static bool IsBattleEndItem(int itemID)
	{
		for(int idx = 0; idx < BattleEndItems.Length; idx++)
		{
			if(BattleEndItems[idx] == itemID)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true as soon as any added item is missing from the battle-end list, and false when
	/// there are no items or all are battle-end items. Example: items 1 and 2 with list [1] return
	/// true at item 2.
	/// </summary>
	public static bool HasNonBattleEndItems(ServerObjects.ServerObj_Response respObj)
	{
		if(respObj.itemsAdded == null)
		{
			return false;
		}
		for(int itemIdx = 0; itemIdx < respObj.itemsAdded.Length; itemIdx++)
		{
			bool found = false;
			for(int rewardIdx = 0; rewardIdx < BattleEndItems.Length; rewardIdx++)
			{
				if(respObj.itemsAdded[itemIdx].itemID == BattleEndItems[rewardIdx])
				{
					found = true;
					break;
				}
			}
			if(!found)
			{
				return true; // Non-battle-end item found
			}
		}
		return false;
	}

	/// <summary>
	/// Builds a tracker for the first progress entry whose event has the pvp_kills type, then stops
	/// after that one. It does nothing when the response carries no progress map.
	/// </summary>
	private void SetupProgressionEventTracker(ServerObjects.ServerObj_Response response)
	{
		if (response.allProgressionEventProgress == null)
		{
			return;
		}

		// Take the first "active" event with the matching ProgressionType.  No support for multiple simultaneously, which is how the server works currently.
		foreach (KeyValuePair<string, ProgressionEventProgress> entry in response.allProgressionEventProgress)
		{
			// Each map key is used to look up the progression event it belongs to.
			ProgressionEvent progressionEvent = GSSchedule.GetSchedulableByItem<ProgressionEvent>(entry.Key);
			if (progressionEvent.progressionType == GSProgressionEvent.ProgressionType.pvp_kills)
			{
				// The tracker is parented without keeping its world position and centred on its
				// parent, then initialized and hidden at once.
				GameObject progressionTrackerGameObject = Instantiate(m_ProgressionEventTrackerPrefab);
				progressionTrackerGameObject.transform.SetParent(m_ProgressionEventTrackerParent, false);
				progressionTrackerGameObject.transform.localPosition = Vector3.zero;
				m_ProgressionEventTracker = progressionTrackerGameObject.GetComponent<submenu_SummonerProgressionTracker>();
				m_ProgressionEventTracker.Initialize(progressionEvent);
				m_ProgressionEventTracker.HideImmediate();
				break;
			}
		}
	}

	/// <summary>
	/// Shows the tracker instantly if one was created, and does nothing otherwise.
	/// </summary>
	public void ShowProgressionEventTracker()
	{
		if (m_ProgressionEventTracker != null)
		{
			m_ProgressionEventTracker.Show(true, submenu_SummonerProgressionTracker.DelayDuration.Immediate);
		}
	}

	#region BUTTONS

	/// <summary>
	/// The first press plays the despawn variant matching the slot count and hides the tracker. A
	/// later press also calls SequenceEndEvent before replaying, which sends the player to the
	/// village.
	/// </summary>
	public void ButtonOkay()
	{
		if(m_OkayPressed)
		{
			SequenceEndEvent();
		}
		m_OkayPressed = true;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		if (m_Victory)
		{
			switch (m_BattleEndRewardCount)
			{
				case 3:
					m_VictoryDespawn3Sequence.Play();
					break;
				case 2:
					m_VictoryDespawn2Sequence.Play();
					break;
				case 1:
					m_VictoryDespawn1Sequence.Play();
					break;
				default:
					m_VictoryDespawnSequence.Play();
					break;
			}
		}
		else
		{
			switch (m_BattleEndRewardCount)
			{
				case 3:
					m_DefeatDespawn3Sequence.Play();
					break;
				case 2:
					m_DefeatDespawn2Sequence.Play();
					break;
				case 1:
					m_DefeatDespawn1Sequence.Play();
					break;
				default:
					m_DefeatDespawnSequence.Play();
					break;
			}
		}

		// Hide progression event panel
		if (m_ProgressionEventTracker != null)
		{
			m_ProgressionEventTracker.Hide();
		}
	}

	#endregion

	#region ANIMATION EVENTS

	/// <summary>
	/// Also reached from a second Okay press; either way it leaves the result screen for the
	/// village.
	/// </summary>
	public void SequenceEndEvent()
	{
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}


	/// <summary>
	/// Moves the final numbers onto the panels. The trophy delta gets a plus sign when zero or
	/// positive, e.g. +20 or -15. The rank change shows only its size: a delta of -3 shows 3 with
	/// the up arrow, and zero shows 0 with neither arrow.
	/// </summary>
	public void UpdateValuesEvent()
	{
		LocUtil.AssignText(m_PlayerTrophyText, m_PlayerTrophies.ToString());
		LocUtil.AssignText(m_PlayerTrophyChangeText, (m_PlayerTrophyDelta >= 0 ? "+" + m_PlayerTrophyDelta.ToString() : m_PlayerTrophyDelta.ToString()));
		LocUtil.AssignText(m_PlayerRankText, m_PlayerRank.ToString());
		LocUtil.AssignText(m_PlayerRankChangeText, Mathf.Abs(m_PlayerRankDelta).ToString());
		m_PlayerRankUpArrow.SetActive(m_PlayerRankDelta < 0);
		m_PlayerRankDownArrow.SetActive(m_PlayerRankDelta > 0);
		LocUtil.AssignText(m_OpponentRankText, m_OpponentRank.ToString());
	}

	#endregion
}
