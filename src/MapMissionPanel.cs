/*
 * A single mission row on the map. SetUp fills the row from the mission's battle data, wires its
 * select button to report the row index and play a sound, sets its lock state and marks the next
 * battle to win. A battle whose needKey equals the recent-win key saved in PlayerPrefs counts as
 * pending: the row stays locked until Update plays the unlock effect, and once the effect's
 * lifetime has passed CleanUpUnlockAnimation unlocks it. Update also counts down the daily
 * hero-piece reset and toggles the found and chance reward indicators. Updates pause while
 * loading, while fading or while the picker animates.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MapMissionPanel : MonoBehaviour
{
	public Text m_MissionName;

	public Button m_SelectButton;

	public SpriteSwapper m_HeroPieceImage;

	public GameObject m_FoundRewardsImage;

	public GameObject m_FoundRewardsText;

	public GameObject m_ChanceRewardsText;

	[FormerlySerializedAs("m_BountyEventDecal")]
	public SpriteSwapper m_EventDecal;

	public Image m_LockImage;

	public ZoopAnimation m_SelectedImage;

	public Image m_Selected;

	public Image m_UnSelectedImage;

	public Text m_DescriptionText;

	public GameObject m_UnlockFX;

	public Canvas m_UnlockFXCanvas;

	private MapMissionPicker m_MissionPicker;

	private int m_MissionIndex;

	private int m_BattleID;

	/// <summary>
	/// PlayerPrefs key holding the needKey value of the battle most recently won; -1 means no
	/// unlock is pending.
	/// </summary>
	public static readonly string RECENT_BATTLE_WIN_KEY = "BattleWinKey";

	private bool m_Unlocked;

	private bool m_PlayingUnlockAnimation;

	private float m_UnlockDuration;

	private float m_Timer;

	/// <summary>
	/// Seconds left until the hero piece resets; -1 or any value at or below zero means no
	/// countdown. MapMissionPicker reads it to show the reset timer.
	/// </summary>
	[System.NonSerialized]
	public float m_DailyPieceResetTime = -1f;

	public GameObject NewBattleChest;

	private bool isNextLoot;

	/// <summary>
	/// Called once after instantiation. Listeners are added on top of any existing ones, so each
	/// extra call adds another pair.
	/// </summary>
	public virtual void SetUp(MapMissionPicker missionPicker, menu_Map.MapLocation.Mission mission, int index, Action<int> missionSelectAction)
	{
		this.m_MissionPicker = missionPicker;
		this.m_MissionIndex = index;
		this.m_BattleID = mission.m_BattleID;
		this.m_MissionName.text = mission.m_MissionName;
		this.m_SelectedImage.gameObject.SetActive(false);
		this.m_EventDecal.gameObject.SetActive(false);
		// The stored value is a timestamp; it is turned into remaining seconds, so a reset 90
		// seconds away gives 90 and greys the hero-piece icon.
		int battlePieceResetTime = DB.BattleDB.GetBattlePieceResetTime(mission.m_BattleID);
		this.m_DailyPieceResetTime = -1f;
		if (battlePieceResetTime > 0)
		{
			this.m_DailyPieceResetTime = (float)DBTimeHelper.SecondsUntilTimestamp(battlePieceResetTime);
			if (this.m_DailyPieceResetTime > 0f)
			{
				// Update turns the icon white again once the countdown reaches zero.
				this.m_HeroPieceImage.myImg.color = UnityEngine.Color.grey;
			}
		}
		if (this.m_FoundRewardsImage != null)
		{
			this.m_FoundRewardsImage.SetActive(this.m_DailyPieceResetTime > 0f);
		}
		if (this.m_FoundRewardsImage != null)
		{
			this.m_FoundRewardsText.SetActive(this.m_DailyPieceResetTime > 0f);
		}
		if (this.m_FoundRewardsImage != null)
		{
			this.m_ChanceRewardsText.SetActive(this.m_DailyPieceResetTime <= 0f);
		}
		this.m_DescriptionText.text = mission.m_MissionDescription;
		// The hero piece's image is found by going from the piece ID to its rankup item class,
		// then to the character with that class.
		int rankupIDByBattleID = DB.BattleDB.GetBattleHeroPieceID(mission.m_BattleID);
		if (rankupIDByBattleID > 0)
		{
			int classID = DB.ClassDB.GetRankupItemClass(rankupIDByBattleID);
			GSCharacter heroPieceCharacter = GSCharacter.ByClassID(classID);
			if (heroPieceCharacter != null)
			{
				string image = heroPieceCharacter.image;
				this.m_HeroPieceImage.SetSprite(image, false);
			}
		}
		// The delegate reads m_MissionIndex when clicked, not when it is added.
		this.m_SelectButton.onClick.AddListener(delegate()
		{
			missionSelectAction(this.m_MissionIndex);
		});
		this.m_SelectButton.onClick.AddListener(delegate()
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_MISSION);
		});
		// Runs before the colour and next-battle setup; SetUnlocked also places the event decal,
		// which happens only for unlocked rows.
		this.UpdateUnlockedState();
		if (DB.BattleDB.BattleIsBeaten(mission.m_BattleID))
		{
			this.m_UnSelectedImage.color = UnityEngine.Color.black;
		}
		else
		{
			this.m_UnSelectedImage.color = UnityEngine.Color.white;
		}
		// Difficulty 2 takes the doom tint, 1 the hard tint, and any other value the easy tint.
		if (menu_Map.s_SelectedDifficulty == 2)
		{
			this.m_Selected.color = ColorConstants.difficultyDoom;
		}
		else if (menu_Map.s_SelectedDifficulty == 1)
		{
			this.m_Selected.color = ColorConstants.difficultyHard;
		}
		else
		{
			this.m_Selected.color = ColorConstants.difficultyEasy;
		}
		// Runs last so that a "next" battle can override the reward indicators set above.
		this.CheckIfNextToComplete();
	}

	/// <summary>
	/// Bounty progression events in their main phase are checked first, and the first whose point
	/// rules match this battle sets the decal and stops that loop. Invasion events in their main
	/// phase can then set the decal again, and a later match overwrites an earlier one.
	/// </summary>
	private void SetUpEventDecal()
	{
		foreach (ProgressionEvent progressionEvent in GSSchedule.GetSchedulablesForCurrentDate<ProgressionEvent>())
		{
			if (progressionEvent.schedule.state == ScheduleState.MainPhase)
			{
				if (progressionEvent != null && progressionEvent.progressionType == GSProgressionEvent.ProgressionType.bounty)
				{
					List<GSEventPointRules> rules = GSEventPointRules.ByEventID(progressionEvent.id);
					if (GSEventPointRules.BattleMatchesRules(this.m_BattleID, rules))
					{
						this.m_EventDecal.SetSprite(progressionEvent.GetResourceSprite(), false);
						this.m_EventDecal.gameObject.SetActive(true);
						if (!Core.Str.IsEmpty(progressionEvent.resourceTooltipID))
						{
							TooltipButton tooltipButton = this.m_EventDecal.GetComponent<TooltipButton>();
							if (tooltipButton != null)
							{
								tooltipButton.SetTooltip(progressionEvent.resourceTooltipID);
							}
						}
						break;
					}
				}
			}
		}
		foreach (InvasionEvent invasionEvent in GSSchedule.GetSchedulablesForCurrentDate<InvasionEvent>())
		{
			if (invasionEvent.schedule.state == ScheduleState.MainPhase)
			{
				DB.BattleDB.BattleDBItem battleByID = DB.BattleDB.GetBattleByID(this.m_BattleID);
				if (invasionEvent != null && battleByID != null)
				{
					GSInvasionEventPhase currentPhase = GSInvasionEventPhase.GetCurrentPhase(invasionEvent);
					// Skips invasions with no current phase or with the current phase already
					// done.
					if (currentPhase == null || invasionEvent.IsCurrentPhaseComplete(currentPhase))
					{
						continue;
					}
					DB.BattleDB.BattleDBItem battleByName = DB.BattleDB.GetBattleByName(currentPhase.battle_name);
					// The badge appears on every battle in the same zone as the phase's target
					// battle.
					if (battleByName != null && battleByName.zoneID == battleByID.zoneID)
					{
						string sprite = null;
						string tooltipTerm = null;
						// Unbeaten battles show the not-beaten badge, beaten battles already
						// searched in this phase show not-found, and all other beaten battles show
						// the search badge.
						if (!DB.BattleDB.BattleIsBeaten(this.m_BattleID))
						{
							sprite = invasionEvent.missionNotBeatenImage;
							tooltipTerm = "TXT_TT_MissionBadge_HuntNotBeaten";
						}
						else if (InvasionEvent.HasBattleBeenSearched(invasionEvent, currentPhase, battleByID.name))
						{
							sprite = invasionEvent.missionNotFoundImage;
							tooltipTerm = "TXT_TT_MissionBadge_HuntNotFound";
						}
						else
						{
							sprite = invasionEvent.missionSearchImage;
							tooltipTerm = "TXT_TT_MissionBadge_Hunt";
						}
						this.m_EventDecal.SetSprite(sprite, false);
						this.m_EventDecal.gameObject.SetActive(true);
						TooltipButton tooltipButton = this.m_EventDecal.GetComponent<TooltipButton>();
						if (tooltipButton != null)
						{
							// The tooltip title is the localized event title; the body is the
							// chosen term formatted with the localized invasion target.
							tooltipButton.SetCustomTooltip(LocUtil.Localize(invasionEvent.title), LocUtil.Localize(tooltipTerm, new object[]
							{
								LocUtil.Localize(invasionEvent.invasionTargetLoc)
							}));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A pending unlock sequence keeps the row locked even when the database says unlocked, so the
	/// animation can reveal it.
	/// </summary>
	public void UpdateUnlockedState()
	{
		this.SetUnlocked(DB.BattleDB.BattleIsUnlocked(this.m_BattleID) && !this.UnlockSequenceReady());
	}

	public int GetIndex()
	{
		return this.m_MissionIndex;
	}

	/// <summary>
	/// A battle is "next" when the user holds its needKey but not its winKey. Such a row shows the
	/// chest, hides the found-reward indicators, relabels the chance text and hides the hero-piece
	/// container two parents up.
	/// </summary>
	public void CheckIfNextToComplete()
	{
		if (this.NewBattleChest != null)
		{
			if (BlitzHelper.currentUser.HasKey(DB.BattleDB.s_Battles[this.m_BattleID].needKey) && !BlitzHelper.currentUser.HasKey(DB.BattleDB.s_Battles[this.m_BattleID].winKey))
			{
				this.isNextLoot = true;
				this.NewBattleChest.SetActive(true);
				this.m_FoundRewardsImage.SetActive(false);
				this.m_FoundRewardsText.SetActive(false);
				this.m_ChanceRewardsText.GetComponent<Text>().text = ScriptLocalization.TXT_SCRIPTS_Map_Next.ToUpper();
				this.m_HeroPieceImage.transform.parent.parent.gameObject.SetActive(false);
			}
			else
			{
				this.NewBattleChest.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Does nothing during the tutorial. For a beaten battle it lists the battle's rewards plus
	/// crafting rewards from current reward events, where a zero battle, zone or difficulty matches
	/// anything. For example, battleID 0, zoneID 5 and difficulty 0 add rewards to every battle in
	/// zone 5 at any difficulty. An unbeaten battle shows the XP tooltip instead. The row is
	/// selected in both cases.
	/// </summary>
	public void ShowPossibleRewards()
	{
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}
		if (DB.BattleDB.BattleIsBeaten(this.m_BattleID))
		{
			List<DB.CraftingDB.QuantityChanceItem> list = DB.BattleDB.FlattenBattleRewardsIntoQCI(this.m_BattleID, !DB.BattleDB.BattleIsBeaten(this.m_BattleID));
			DB.BattleDB.BattleDBItem battleDBItem = DB.BattleDB.GetAllBattles()[this.m_BattleID];
			foreach (RewardEvent rewardEvent in GSSchedule.GetSchedulablesForCurrentDate<RewardEvent>())
			{
				if (rewardEvent.battles != null)
				{
					for (int i = 0; i < rewardEvent.battles.Count; i++)
					{
						GSRewardEventBattle rewardBattle = rewardEvent.battles[i];
						if (rewardBattle.battleID == 0 || rewardBattle.battleID == this.m_BattleID)
						{
							if (rewardBattle.zoneID == 0 || rewardBattle.zoneID == battleDBItem.zoneID)
							{
								if (rewardBattle.difficulty == 0 || rewardBattle.difficulty == menu_Map.s_SelectedDifficulty)
								{
									if (rewardBattle.craftingID != 0)
									{
										list.AddRange(DB.CraftingDB.FlattenCraftQC(rewardBattle.craftingID));
									}
								}
							}
						}
					}
				}
			}
			if (list != null)
			{
				RewardTooltip.Get().OpenTooltip(list, null, "TXT_UI_QuickLoot_PossibleRewards");
			}
		}
		else
		{
			Tooltip.Get().OpenTooltip("XPIcon_MapPanel");
		}
		this.m_MissionPicker.SelectMission(this.GetIndex());
	}

	/// <summary>
	/// Clearing the key first makes UnlockSequenceReady false, so Update does not start the effect
	/// again on the next frame.
	/// </summary>
	public void PlayUnlockAnimation()
	{
		PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1);
		// Invoking the click runs the same listeners as a tap, selecting this row and playing the
		// select sound.
		this.m_SelectButton.onClick.Invoke();
		this.m_PlayingUnlockAnimation = true;
		// Override sorting draws the effect above sibling rows, and the parent scroll view is
		// frozen while it plays.
		this.m_UnlockFXCanvas.overrideSorting = true;
		base.GetComponentInParent<ScrollRect>().enabled = false;
		this.m_UnlockFX.gameObject.SetActive(true);
		// The effect lifetime sets how long Update waits before calling CleanUpUnlockAnimation.
		this.m_UnlockDuration = GameUtil.CalculateEffectLifetime(this.m_UnlockFX);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_area_unlock", false);
	}

	/// <summary>
	/// Undoes each change made by PlayUnlockAnimation and then unlocks the row.
	/// </summary>
	public void CleanUpUnlockAnimation()
	{
		this.m_PlayingUnlockAnimation = false;
		this.m_UnlockFXCanvas.overrideSorting = false;
		base.GetComponentInParent<ScrollRect>().enabled = true;
		this.m_UnlockFX.gameObject.SetActive(false);
		this.SetUnlocked(true);
	}

	public bool IsUnlocked()
	{
		return this.m_Unlocked;
	}

	private bool UnlockSequenceReady()
	{
		// ContainsKey is checked first so the dictionary lookup cannot throw for unknown battle
		// IDs.
		return DB.BattleDB.s_Battles.ContainsKey(this.m_BattleID) && PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1) == DB.BattleDB.s_Battles[this.m_BattleID].needKey;
	}

	/// <summary>
	/// The event decal is set up only on unlock; locking leaves the decal as it is.
	/// </summary>
	private void SetUnlocked(bool unlocked)
	{
		this.m_Unlocked = unlocked;
		if (unlocked)
		{
			this.m_SelectButton.interactable = true;
			this.m_LockImage.gameObject.SetActive(false);
			this.m_DescriptionText.gameObject.SetActive(true);
			this.SetUpEventDecal();
		}
		else
		{
			this.m_SelectButton.interactable = false;
			this.m_LockImage.gameObject.SetActive(true);
			this.m_DescriptionText.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Subscribing and unsubscribing in this pair means only enabled rows hear of finished reward
	/// sequences. Removal with a new delegate works because delegates compare by target and method.
	/// </summary>
	private void OnEnable()
	{
		RewardSequenceScreen.OnRewardSquenceCompleted += new RewardSequenceScreen.RewardSquenceCompleted(this.ItemsUpdated);
	}

	private void OnDisable()
	{
		RewardSequenceScreen.OnRewardSquenceCompleted -= new RewardSequenceScreen.RewardSquenceCompleted(this.ItemsUpdated);
	}

	/// <summary>
	/// Starts the countdown only if none is running, for example when a win has just set a new
	/// reset time.
	/// </summary>
	private void ItemsUpdated()
	{
		if (this.m_DailyPieceResetTime <= 0f)
		{
			int battlePieceResetTime = DB.BattleDB.GetBattlePieceResetTime(this.m_BattleID);
			if (battlePieceResetTime > 0)
			{
				this.m_DailyPieceResetTime = (float)DBTimeHelper.SecondsUntilTimestamp(battlePieceResetTime);
			}
		}
	}

	private void Update()
	{
		// While loading, fading or while the list is animating, neither the countdown nor the
		// unlock effect timer advances.
		if (Singleton<LoadingManager>.Instance.IsLoading() || Singleton<LoadingManager>.Instance.isFading || this.m_MissionPicker.IsAnimating())
		{
			return;
		}
		if (this.m_DailyPieceResetTime > 0f)
		{
			// The remaining time is recomputed from the timestamp each frame rather than reduced
			// by deltaTime, so it cannot drift.
			this.m_DailyPieceResetTime = (float)DBTimeHelper.SecondsUntilTimestamp(DB.BattleDB.GetBattlePieceResetTime(this.m_BattleID));
			if (this.m_DailyPieceResetTime <= 0f)
			{
				this.m_HeroPieceImage.myImg.color = UnityEngine.Color.white;
			}
		}
		if (this.m_FoundRewardsImage != null)
		{
			this.m_FoundRewardsImage.SetActive(this.m_DailyPieceResetTime > 0f);
		}
		if (this.m_FoundRewardsImage != null)
		{
			this.m_FoundRewardsText.SetActive(this.m_DailyPieceResetTime > 0f);
		}
		if (this.m_FoundRewardsImage != null)
		{
			this.m_ChanceRewardsText.SetActive(this.m_DailyPieceResetTime <= 0f);
		}
		// Waits until any island unlock sequence on the map has finished.
		if (!menu_Map.s_PlayingIslandUnlockSequence && this.UnlockSequenceReady())
		{
			this.PlayUnlockAnimation();
		}
		if (this.m_PlayingUnlockAnimation)
		{
			this.m_Timer += Time.deltaTime;
			if (this.m_Timer > this.m_UnlockDuration)
			{
				this.CleanUpUnlockAnimation();
			}
		}
	}
}
