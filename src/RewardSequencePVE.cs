/*
 * Runs the post-battle victory screen for PVE battles. Setup reads the server response and battle
 * state to choose which navigation buttons appear, spawns the reward chest, unit XP rows, bounty
 * trackers and invasion notes, and hides the panel off-screen. Update then waits for a tap that
 * opens the chest, or skips that wait when there were no rewards. After a short timer it starts
 * DoAnimSequence, which slides the panel in and plays unit XP, reward list and player XP
 * animations in order. The player XP bar fill is then driven frame by frame from Update through
 * XPFXLanded and XPGainedFX, using shared timer and flag fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using DarkTonic.MasterAudio;
using DG.Tweening;
using DB;
using System;

public class RewardSequencePVE : MonoBehaviour
{
	/// <summary>
	/// Receives the response and XP total in Setup; its RewardListItemAnimate coroutine and
	/// m_SkipRewardSequence flag are driven from this class.
	/// </summary>
	[SerializeField] AnimatedRewardList m_AnimatedRewardList;

	[SerializeField] GameObject tutorialGlowVillage;       //shown when in the tutorial
	[SerializeField] GameObject tutorialGlowWorld;
	[SerializeField] GameObject SkipButton;                                     // Button that will skip reward sequence.  Instance will be destroyed when sequence is complete.
	[SerializeField] Transform m_UnitRewardArea;
	/// <summary>
	/// Friendship floaty texts made in Setup; each is created inactive at its reward row's
	/// position.
	/// </summary>
	private List<RectTransform> m_UnitFriendRewards = new();
	[SerializeField] Button m_ReplayButton;
	[SerializeField] Button m_WorldMapButon;
	[SerializeField] Button m_NextButton;
	[SerializeField] Button m_VillageButton;

	//storage
	float m_RewardsTimer = 0.7f;

	[SerializeField] SkeletonGraphic m_VictorySpine;
	[SerializeField] SkeletonGraphic m_TrumpetLeftSpine;
	[SerializeField] SkeletonGraphic m_TrumpetRightSpine;
	[SerializeField] submenu_SummonerProgressionTracker m_ProgressionEventTrackerPrefab;
	[SerializeField] RectTransform m_ProgressionEventTrackerLocator;
	[SerializeField] RectTransform m_RectMain;
	/// <summary>
	/// Start position of m_RectMain set in Setup; DoAnimSequence snaps it to m_RectMainP2.
	/// </summary>
	public Vector2 m_RectMainP1 = new Vector2(3, 900f);
	public Vector2 m_RectMainP2 = new Vector2(3, 45f);
	float m_RectMainInTime = .4f;
	GameObject mChestInstance;
	public Text mPrefabTxtFriendship;
	public GameObject m_ChestPrefab;
	public GameObject m_EventChestPrefab;
	public Image m_BGCover;
	/// <summary>
	/// Holds the cover's colour from before Setup zeroes its alpha; DoAnimSequence fades back to it
	/// after the white flash.
	/// </summary>
	Color m_BGCoverOrigColor = new();

	/// <summary>
	/// Set once by OpenChest; while false and rewards exist, Update returns early and no timer
	/// runs.
	/// </summary>
	bool mOpened = false;
	bool animStarted = false;
	/// <summary>
	/// True when the response had no currency rewards; Update then skips the chest-open wait
	/// entirely.
	/// </summary>
	bool noRewards = false;

	//reference
	BattleManager mManager;

	int userXPShown = 0;
	int userXPTarget = 0;
	int friendshipShown = 0;
	int friendshipTarget = 0;

	bool skipRewardSequence;          // true of user has selected to skip reward sequence

	/// <summary>
	/// While true, OpenChest ignores taps, so the chest cannot be opened during the loot token
	/// tutorial.
	/// </summary>
	bool doingLootTokenTutorial;

	/// <summary>
	/// Found by scanning every zone in Setup; the battle index counts battles across all zones, not
	/// within one zone.
	/// </summary>
	int nextZoneIndex = -1;
	int nextBattleIndex = -1;
	DB.BattleDB.BattleZone nextZone = null;
	DB.BattleDB.BattleDBItem nextBattle = null;

	/// <summary>
	/// Only the last tracker built by SetupBountyRewards is kept here, and only that one is touched
	/// by DoAnimSequence.
	/// </summary>
	submenu_SummonerProgressionTracker m_ProgressionEventTracker;

	List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();
	public QuickLootStaminaBox KitsuneBox;
	public GameObject OutOfKitsuneMessage;

	public SkeletonGraphic m_FXXPBarFlash;
	public Text m_PlayerProfileName;
	public Text m_PlayerProfileLevel;
	public Text m_PlayerProfileXP;
	public SpriteSwapper m_PlayerProfileImage;
	public Image m_PlayerLevelProgressBar;
	public SkeletonGraphic m_FXXPZinger;
	/// <summary>
	/// Set in Setup when the summed user XP is above zero; AnimPlayerXP only plays the bar effects
	/// when it is true.
	/// </summary>
	bool m_EarnedPlayerXPReward;

	float m_Timer;
	float m_FXTimer;
	float m_CurrentValue;
	/// <summary>
	/// XPFXCouroutine makes Update call XPGainedFX each frame; XPFXTimer makes Update count
	/// m_FXTimer up to m_XPDelay; XPRollOver marks the second fill pass after a level-up.
	/// </summary>
	bool XPFXCouroutine = false;
	bool XPFXTimer = false;
	bool XPRollOver = false;
	bool LevelGained = false;
	public float m_XPSequenceStartDelay;

	public ParticleSystem m_ConfettiRight;
	public ParticleSystem m_ConfettiLeft;
	public menu_BattleOptions m_BattleUI;
	public GraphicRaycaster m_GraphicBlocker;

	/// <summary>
	/// Seconds Update waits after AnimPlayerXP sets XPFXTimer before calling XPFXLanded.
	/// </summary>
	private float m_XPDelay = 0.8f;
	/// <summary>
	/// Fraction of the bar the current fill pass adds, set by XPFXLanded and scaled by m_Timer in
	/// XPGainedFX.
	/// </summary>
	private float inbetweenValue;

	/// <summary>
	/// Must run before the object's Update can start the sequence; it also activates this game
	/// object and fills every list the coroutines later animate.
	/// </summary>
	public void Setup(ServerObjects.ServerObj_Response respObj)
	{
		{
			mManager = GameObject.FindObjectOfType<BattleManager>();
		}


		tutorialGlowVillage.SetActive(false);
		tutorialGlowWorld.SetActive(false);
		nextZone = null;
		nextBattle = null;
		m_NextButton.gameObject.SetActive(false);
		// The next battle is the one whose needKey equals the finished battle's winKey; break
		// leaves only the inner loop, so later zones are still scanned.
		int zoneTotalIndex = 0;
		int battleTotalIndex = 0;
		DB.BattleDB.BattleDBItem prevBattle = DB.BattleDB.s_Battles[BattleInitData.GetBattleID()];
		foreach (DB.BattleDB.BattleZone zone in DB.BattleDB.GetAllBattleZones().Values)
		{
			foreach (DB.BattleDB.BattleDBItem battle in DB.BattleDB.GetBattlesInZone(zone.ID, BattleInitData.difficulty))
			{
				if (prevBattle.winKey == battle.needKey)
				{
					nextZone = zone;
					nextBattle = battle;
					nextZoneIndex = zoneTotalIndex;
					nextBattleIndex = battleTotalIndex;
					m_NextButton.gameObject.SetActive(true);
					break;
				}
				++battleTotalIndex;
			}
			++zoneTotalIndex;
		}

		// If I got to battle via a challenge event, ensure that I  cannot replay or go to village or worldmap but can advance to next battle
		if (BattleInitData.gameMode == GameMode.ChallengeEvent)
		{
			m_WorldMapButon.gameObject.SetActive(false);
			m_ReplayButton.gameObject.SetActive(false);
			m_VillageButton.gameObject.SetActive(false);
			m_NextButton.gameObject.SetActive(true);
		}
		else if (BattleInitData.GetBattleID() > 0 && DB.BattleDB.BattleIsLastInZone(BattleInitData.GetBattleID()))
		{
			m_WorldMapButon.gameObject.SetActive(true);
			m_ReplayButton.gameObject.SetActive(false);
			m_VillageButton.gameObject.SetActive(false);
			m_NextButton.gameObject.SetActive(false);
		}

		// The tutorial battle leaves only the village button, with its glow.
		if (BattleManager.Instance().isTutorialBattle)
		{   //Change so players can't go anywhere else unless its the final battle
			tutorialGlowVillage.SetActive(true);
			m_VillageButton.gameObject.SetActive(true);
			m_ReplayButton.gameObject.SetActive(false);
			m_NextButton.gameObject.SetActive(false);
			m_WorldMapButon.gameObject.SetActive(false);
		}

		// Battles with no positive ID, or PVP battles, lose world map, replay and next; this chain
		// is separate from the blocks above.
		if (BattleInitData.GetBattleID() <= 0 || BattleInitData.pvpID > 0)
		{
			m_WorldMapButon.gameObject.SetActive(false);
			m_ReplayButton.gameObject.SetActive(false);
			m_NextButton.gameObject.SetActive(false);
		}
		else if (BattleInitData.GetBattleID() == 105
			|| BattleInitData.GetBattleID() == 106
			|| BattleInitData.GetBattleID() == 107)
		{
			if (!BattleInitData.battleHasBeenBeatenBefore)
			{
				m_VillageButton.gameObject.SetActive(true);
				tutorialGlowVillage.SetActive(true);
				m_WorldMapButon.gameObject.SetActive(false);
				m_ReplayButton.gameObject.SetActive(false);
				m_NextButton.gameObject.SetActive(false);
			}

		}
		else if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.staminaPVE, DB.BattleDB.GetBattleStaminaCost(BattleInitData.GetBattleID()), false))
		{
			m_ReplayButton.interactable = false;
		}

		// A non-null curAdded means rewards were granted, so a chest is spawned; otherwise
		// noRewards lets Update skip the chest tap.
		if (respObj.curAdded != null)
		{
			if (KitsuneBox != null && BattleInitData.battleHasBeenBeatenBefore)
			{
				KitsuneBox.gameObject.SetActive(true);
			}

			if (OutOfKitsuneMessage != null)
			{
				OutOfKitsuneMessage.SetActive(false);
			}

			if (mManager != null)
			{
				// Only show chest for non-PVP battles
				if (BattleInitData.pvpID <= 0)
				{
					// Battles not beaten before get the event chest prefab; repeat clears get the
					// normal one.
					if (!BattleInitData.battleHasBeenBeatenBefore)
					{
						// Instantiate event chest       
						mChestInstance = Instantiate<GameObject>(m_EventChestPrefab);
					}
					else
					{
						mChestInstance = Instantiate<GameObject>(m_ChestPrefab);
					}

					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_appear");

					// Position and orient center container under camera.
					mChestInstance.transform.position = mManager.map.GetCurrentEnemyControllerOrientation().GetPosition();
					mChestInstance.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward, Vector3.up);
				}
			}
		}
		else
		{
			noRewards = true;
			if (OutOfKitsuneMessage != null)
			{
				OutOfKitsuneMessage.SetActive(true);
			}
		}

		// Sums every entry of userExpAdded, e.g. [10, 25] gives 35; zero or a null array hides the
		// player XP panel.
		userXPTarget = 0;
		if (respObj.userExpAdded != null)
		{
			for (int i = 0; i < respObj.userExpAdded.Length; i++)
			{
				userXPTarget += respObj.userExpAdded[i];
			}
		}

		// Sums every inner value into totalFriendship, and per outer key into
		// friendshipClassPoints; e.g. {3: {1: 5, 2: 4}} gives a total of 9 and an entry 3 → 9.
		System.Collections.Generic.Dictionary<int, int> friendshipClassPoints = new System.Collections.Generic.Dictionary<int, int>();
		int totalFriendship = 0;
		if (BattleOverData.classFriendshipGained != null)
		{
			foreach (int event_id in BattleOverData.classFriendshipGained.Keys)
			{
				foreach (int class_id in BattleOverData.classFriendshipGained[event_id].Keys)
				{
					totalFriendship += BattleOverData.classFriendshipGained[event_id][class_id];
					if (!friendshipClassPoints.ContainsKey(event_id))
						friendshipClassPoints.Add(event_id, BattleOverData.classFriendshipGained[event_id][class_id]);
					else
						friendshipClassPoints[event_id] += BattleOverData.classFriendshipGained[event_id][class_id];
				}
			}
		}
		friendshipTarget = totalFriendship;

		//small level of paranoia here
		if (BattleOverData.unitExpGained == null)
			BattleOverData.unitExpGained = new System.Collections.Generic.Dictionary<int, int>();

		// Owned party heroes that gained no XP are added with 0 so each still gets a reward row.
		foreach (Character c in BattleInitData.heroes)
		{
			if (!BattleOverData.unitExpGained.ContainsKey(c.unitID) && BlitzHelper.currentUser.units.ContainsKey(c.unitID))
			{
				BattleOverData.unitExpGained.Add(c.unitID, 0);
			}
		}

		// Each key here is used to index currentUser.units, so every unit in unitExpGained must be
		// owned by the user.
		foreach (int unitId in BattleOverData.unitExpGained.Keys)
		{
			// mult stays 0 when no multiplier was applied; analytics are only sent when one was.
			float mult = 0f;
			if (respObj.xpMultipliersApplied != null && respObj.xpMultipliersApplied.TryGetValue(unitId, out mult))
			{
				Singleton<AnalyticsManager>.Instance.DieHeroXPApplied(BlitzHelper.currentUser.units[unitId], BattleOverData.unitExpGained[unitId], mult, BattleOverData.battleID);
			}

			listItem_RewardUnit item = listItem_RewardUnit.Instantiate(
				BlitzHelper.currentUser.units[unitId],
				BlitzHelper.currentUser.units[unitId].displayExp,
				BattleOverData.unitExpGained[unitId],
				mult);
			m_RewardUnits.Add(item);
			item.transform.SetParent(m_UnitRewardArea, false);

			// Add floaty for friendship
			if (friendshipClassPoints.ContainsKey(BlitzHelper.currentUser.units[unitId].classID))
			{
				Text floatyText = GameObject.Instantiate<Text>(mPrefabTxtFriendship);
				floatyText.transform.SetParent(transform, false);
				floatyText.name = "txtEffect";

				floatyText.text = string.Empty + friendshipClassPoints[BlitzHelper.currentUser.units[unitId].classID];
				floatyText.transform.localScale = new Vector3(1, 1, 1);
				floatyText.GetComponent<RectTransform>().position = item.transform.position;
				floatyText.gameObject.SetActive(false);
				m_UnitFriendRewards.Add(floatyText.GetComponent<RectTransform>());
			}
		}

		m_AnimatedRewardList.Initialize(respObj, userXPTarget);
		SetupBountyRewards(respObj);
		SetUpInvasionRewards(respObj);

		// The cover becomes fully transparent and the panel is placed at m_RectMainP1, with the
		// victory spines hidden, until DoAnimSequence brings them in.
		m_BGCoverOrigColor = m_BGCover.color;
		m_BGCover.color = new Color(m_BGCover.color.r, m_BGCover.color.g, m_BGCover.color.b, 0);
		m_RectMain.anchoredPosition = m_RectMainP1;
		m_VictorySpine.gameObject.SetActive(false);
		m_TrumpetLeftSpine.gameObject.SetActive(false);
		m_TrumpetRightSpine.gameObject.SetActive(false);

		gameObject.SetActive(true);


		// The panel starts from the level, bar fill and XP text saved in PlayerPrefs before the
		// battle, falling back to current values, so the later fill animates from the old state.
		if (userXPTarget > 0)
		{
			m_EarnedPlayerXPReward = true;
			m_PlayerProfileName.text = GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername());
			int levelText = PlayerPrefs.GetInt(AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel());
			m_PlayerProfileLevel.text = LocUtil.Localize("Text_LVL_Abreviated", levelText);
			Vector2 anchor = m_PlayerLevelProgressBar.rectTransform.anchorMax;
			anchor.x = PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel());
			m_PlayerLevelProgressBar.rectTransform.anchorMax = anchor;
			string xpText = PlayerPrefs.GetString(AccountLevelDB.S_PlayerTextToLevelBeforeBattle, AccountLevelDB.GetExpTextToNextLevel());
			m_PlayerProfileXP.text = xpText;
			UI.Util.SetPlayerAvatarSprite(m_PlayerProfileImage);
			m_PlayerLevelProgressBar.GetComponent<UITintable>().SetTint(ColorConstants.FromHex("#562EA4FF"));
		}
		else
		{
			m_PlayerProfileName.transform.parent.gameObject.SetActive(false);
		}

		CheckLootTokenTutorial();
	}

	/// <summary>
	/// When the loot token tutorial starts, chest opening is blocked until the coroutine sees the
	/// tutorial end.
	/// </summary>
	private void CheckLootTokenTutorial()
	{
		if (IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.LOOT_TOKEN))
		{
			doingLootTokenTutorial = true;
			StartCoroutine(LootTokenTutorial());
		}
	}

	/// <summary>
	/// Polls once per frame until the tutorial flag clears.
	/// </summary>
	private IEnumerator LootTokenTutorial()
	{
		while (IntroTutorialManager.isTutorial)
		{
			yield return null;
		}
		doingLootTokenTutorial = false;
	}

	/// <summary>
	/// Builds one tracker per progression event that can be found in the schedule, each hidden at
	/// once; unknown event IDs are skipped.
	/// </summary>
	private void SetupBountyRewards(ServerObjects.ServerObj_Response respObj)
	{
		if (respObj.allProgressionEventProgress == null)
		{
			return;
		}

		foreach (string progressionEventId in respObj.allProgressionEventProgress.Keys)
		{
			ProgressionEvent progressionEvent = GSSchedule.GetSchedulableByItem<ProgressionEvent>(progressionEventId);
			if (progressionEvent != null)
			{
				m_ProgressionEventTracker = GameObject.Instantiate<submenu_SummonerProgressionTracker>(m_ProgressionEventTrackerPrefab);
				m_ProgressionEventTracker.transform.SetParent(m_ProgressionEventTrackerLocator, false);
				m_ProgressionEventTracker.transform.localPosition = Vector3.zero;
				m_ProgressionEventTracker.Initialize(progressionEvent);
				m_ProgressionEventTracker.HideImmediate();
			}
		}
	}

	/// <summary>
	/// Several notes can share one ID; Random.Range with integers excludes the upper bound, so the
	/// pick is an index from 0 to Count − 1.
	/// </summary>
	private GSInvasionEventNotes GetNote(String noteID)
	{
		System.Collections.Generic.List<GSInvasionEventNotes> noteList = GSInvasionEventNotes.ByNoteId(noteID);
		return noteList[UnityEngine.Random.Range(0, noteList.Count)];
	}

	/// <summary>
	/// For each unfinished invasion phase this picks note IDs by priority: same battle, then same
	/// zone, then difficulty change, and only if none of those applies, the notes listed in the
	/// progress data.
	/// </summary>
	private void SetUpInvasionRewards(ServerObjects.ServerObj_Response resp)
	{
		// If the user has no kitsune early out
		if (Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() == 0)
		{
			return;
		}

		// If no event chapters early out
		if (resp.eventProgress == null || resp.eventProgress.invasionEventProgress == null || resp.eventProgress.invasionEventProgress.Count == 0)
		{
			return;
		}

		GSInvasionEventNotes firstNote = null;

		for (int i = 0; i < resp.eventProgress.invasionEventProgress.Count; ++i)
		{
			InvasionEventProgress progress = resp.eventProgress.invasionEventProgress[i];

			// If the invasion event is completed early out
			if (progress.IsPhaseComplete())
			{
				continue;
			}

			// Try and find the relevent phase progress data
			InvasionEvent phase = GSSchedule.GetSchedulableByItem<InvasionEvent>(progress.event_id);
			if (phase == null)
			{
				continue;
			}

			// Setup Notes to be displayed
			List<GSInvasionEventNotes> stagedNoteList = new List<GSInvasionEventNotes>();

			String key = null;
			if (progress.same_battle && !Core.Str.IsEmpty(phase.firstBattleNoteID))
			{
				key = phase.firstBattleNoteID;
			}
			else if (progress.same_zone && !Core.Str.IsEmpty(phase.closeNoteID))
			{
				key = phase.closeNoteID;
			}
			else if ((progress.to_easy && !Core.Str.IsEmpty(phase.toEasyNoteID)) || (progress.to_hard && !Core.Str.IsEmpty(phase.toHardNoteID)))
			{
				if (progress.to_easy && progress.to_hard && !Core.Str.IsEmpty(phase.splitDifficultyNoteID))
				{
					key = phase.splitDifficultyNoteID;
				}
				else if (progress.to_easy && !Core.Str.IsEmpty(phase.toEasyNoteID))
				{
					key = phase.toEasyNoteID;
				}
				else if (progress.to_hard && !Core.Str.IsEmpty(phase.toHardNoteID))
				{
					key = phase.toHardNoteID;
				}
			}
			else if (progress.notes != null)
			{
				for (int j = 0; j < progress.notes.Length; ++j)
				{
					stagedNoteList.Add(GetNote(progress.notes[j]));
				}
			}

			if (!Core.Str.IsEmpty(key))
			{
				stagedNoteList.Add(GetNote(key));
			}

			// If we havent shown the event yet show it
			if (firstNote == null && stagedNoteList.Count > 0)
			{
				string pref = Core.Str.Build("ShownFirstNote", progress.event_id);
				if (!BlitzPlayerPrefs.HasKey(pref))
				{
					BlitzPlayerPrefs.SetInt(pref, 1);
					firstNote = stagedNoteList[stagedNoteList.Count - 1];
					BattleUIManager.Instance().OpenNote(firstNote, phase);
				}
			}

			// Add all the notes for this phase
			for (int j = 0; j < stagedNoteList.Count; ++j)
			{
				m_AnimatedRewardList.AddInvasionNote(stagedNoteList[j], phase);
			}
		}
	}


	public void ButtonVillage()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// The flag is set before EnterVillage so the transition goes to the village home.
		BattleInitData.returnToVillageHome = true;
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	/// <summary>
	/// Destroys the skip button and sets the skip flag both here and on the reward list, which
	/// shortens their waits.
	/// </summary>
	public void ButtonSkipRewardSequence()
	{
		if (SkipButton != null)
		{
			Destroy(SkipButton);
		}

		skipRewardSequence = true;
		m_AnimatedRewardList.m_SkipRewardSequence = true;
	}


	public void ButtonMap()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	public void ButtonReplay()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		// Passing the current battle ID to EnterVillage replays it; ButtonNext passes 0 when no
		// next battle was found.
		Singleton<PostBattleClearManager>.Instance.EnterVillage(BattleInitData.GetBattleID());
	}

	public void ButtonNext()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<PostBattleClearManager>.Instance.EnterVillage(nextBattle != null ? nextBattle.ID : 0);
	}

	IEnumerator AnimPlayerFriendship()
	{	//Not used anymore, no more player friendship award
		yield return null;
	}

	/// <summary>
	/// Starts every reward row's animation at once, holds the count loop sound for the base bar
	/// duration, and then fades it out over 0.1 s.
	/// </summary>
	IEnumerator AnimUnitXP()
	{
		const string soundName = "ui_victorypanel_characterxp_count_loop";
		PlaySoundResult sound = Singleton<AudioManager>.Instance.PlaySound(soundName);

		foreach (Transform rewardUnit in m_UnitRewardArea)
		{
			listItem_RewardUnit s = rewardUnit.GetComponent<listItem_RewardUnit>();
			s.StartAnim();
		}

		if (!skipRewardSequence)
		{
			yield return new WaitForSeconds(RewardXPBar.BASE_ANIMATION_DURATION);
		}
		else
		{
			// We need to add this or it won't show the first XP bar anim
			yield return new WaitForSeconds(0.01f);
		}

		if (sound != null)
		{
			Singleton<AudioManager>.Instance.StopSound(sound, 0.1f);
		}
		else
		{
			Debug.LogError($"RewardsSequnecePVE.AnimUnitXP: Null play sound result from sound id {soundName}.");
		}
	}

	/// <summary>
	/// After m_XPSequenceStartDelay, spawns a flash on the reward list's XP item, and 0.8 s later
	/// sets XPFXTimer, which hands control to Update.
	/// </summary>
	IEnumerator AnimPlayerXP()
	{
		yield return new WaitForSeconds(m_XPSequenceStartDelay);
		
		if (m_EarnedPlayerXPReward)
		{
			SkeletonGraphic flash = Instantiate(m_FXXPBarFlash, m_AnimatedRewardList.m_XPItemRef.transform.position, m_FXXPBarFlash.transform.rotation, m_AnimatedRewardList.m_XPItemRef.transform);
			flash.gameObject.SetActive(true);
			
			yield return new WaitForSeconds(0.8f);
			ZoopAnimation.StartZoop(m_FXXPZinger.gameObject, true);
			XPFXTimer = true;
		}
		yield return null;
	}

	/// <summary>
	/// Runs once, started from Update, and plays the victory reveal and each reward animation in
	/// order, each waiting for the previous one to finish.
	/// </summary>
	IEnumerator DoAnimSequence()
	{
		if (KitsuneBox != null && KitsuneBox.gameObject.activeSelf)
		{
			KitsuneBox.gameObject.SetActive(false);
		}

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_victorypanel_appear");

		// The cover fades to white over 0.3 s, and the wait matches it so the panel moves in
		// behind a full flash.
		m_BGCover.DOColor(Color.white, 0.3f);
		yield return new WaitForSeconds(0.3f);

		bool wait = true;
		m_BattleUI.gameObject.SetActive(false);
		// A zero-length tween snaps the panel in place; its OnComplete restarts both confetti
		// systems from a cleared state and releases the wait loop below.
		m_RectMain.DOAnchorPos(m_RectMainP2, 0f).OnComplete(() =>
		{
			if (m_ConfettiRight != null)
			{
				m_ConfettiRight.gameObject.SetActive(true);
				m_ConfettiRight.Clear();
				m_ConfettiRight.Simulate(0f, true, true);
				m_ConfettiRight.Play();
			}
			if (m_ConfettiLeft != null)
			{
				m_ConfettiLeft.gameObject.SetActive(true);
				m_ConfettiLeft.Clear();
				m_ConfettiLeft.Simulate(0f, true, true);
				m_ConfettiLeft.Play();
			}
			wait = false;
		});


		while (wait)
		{
			yield return null;
		}

		m_BGCover.DOColor(m_BGCoverOrigColor, 0.5f);

		m_VictorySpine.gameObject.SetActive(true);
		m_TrumpetLeftSpine.gameObject.SetActive(true);
		m_TrumpetRightSpine.gameObject.SetActive(true);

		// Turning off this raycaster stops it taking hits on its canvas once the panel is shown.
		m_GraphicBlocker.enabled = false;
		yield return StartCoroutine(AnimPlayerFriendship());
		yield return StartCoroutine(AnimUnitXP());

		yield return m_AnimatedRewardList.RewardListItemAnimate();
		yield return StartCoroutine(AnimPlayerXP());

		if (m_ProgressionEventTracker != null)
		{
			m_ProgressionEventTracker.Show(show: false, submenu_SummonerProgressionTracker.DelayDuration.Immediate);
		}

		if (SkipButton != null)
		{
			Destroy(SkipButton);
		}
	}

	/// <summary>
	/// Stops both looping sounds by name, since their handles are not kept here, and destroys the
	/// reward entries and chest this object created.
	/// </summary>
	void OnDestroy()
	{
		//these shutdown the globally playing sounds from this script, done to fix a few sound bugs
		if (Singleton<AudioManager>.Instance != null)
		{
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_playerxp_count_loop", 0.1f);
			Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_characterxp_count_loop", 0.1f);
		}

		foreach (listItem_RewardUnit item in m_RewardUnits)
		{
			Destroy(item);
		}
		m_RewardUnits.Clear();

		if (mChestInstance != null)
		{
			Destroy(mChestInstance);
		}
	}

	/// <summary>
	/// Returns whether the chest is open. The first frame with the left button held (outside the
	/// tutorial) opens it. A press near the chest plays its open animation; any other press, or
	/// having no chest, halves m_RewardsTimer instead (e.g. 0.7 s becomes 0.35 s).
	/// </summary>
	bool OpenChest()
	{
		if (mOpened || !Input.GetMouseButton(0) || doingLootTokenTutorial)
		{
			return mOpened;
		}

		mOpened = true;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_battlechest_open");

		if (mChestInstance != null)
		{
			SkinnedMeshRenderer chest = mChestInstance.GetComponentInChildren<SkinnedMeshRenderer>();
			Vector3 boundsCenter = Camera.main.WorldToScreenPoint(chest.bounds.center);
			Vector3 boundsTop = Camera.main.WorldToScreenPoint(chest.bounds.center + (1.5f * chest.bounds.extents.magnitude * Vector3.up));
			// A press counts as on the chest when its screen distance from the chest's centre is
			// less than that of a point 1.5 times the bounds extent above the centre.
			if (Core.Util.SqrDistance(Input.mousePosition, boundsCenter) < Core.Util.SqrDistance(boundsTop, boundsCenter))
			{
				Animator[] anims = mChestInstance.GetComponentsInChildren<Animator>();
				foreach (Animator anim in anims)
				{
					if (anim != null)
					{
						anim.SetBool("death", true);
					}
				}

				return true;
			}
		}

		m_RewardsTimer = 0.5f * m_RewardsTimer;
		return true;
	}

	// Update is called once per frame
	void Update()
	{
		// Nothing runs until OpenChest reports the chest open, unless there were no rewards.
		if (!noRewards && !OpenChest())
		{
			return;
		}

		// After opening, m_RewardsTimer counts down; animStarted makes sure the sequence starts
		// only once.
		m_RewardsTimer -= Time.deltaTime;
		if (m_RewardsTimer <= 0 && !animStarted)
		{
			animStarted = true;
			StartCoroutine(DoAnimSequence());
		}

		if(XPFXTimer)
		{
			m_FXTimer += Time.deltaTime;
			if (m_FXTimer > m_XPDelay)
			{
				XPFXTimer = false;
				// A level-up is detected by comparing the level saved before battle with the
				// current one.
				LevelGained = (PlayerPrefs.GetInt(AccountLevelDB.S_PlayerLevelTextBeforeBattle, BlitzHelper.currentUser.GetLevel()) != BlitzHelper.currentUser.GetLevel());
				XPFXLanded();
			}
		}

		if(XPFXCouroutine)
		{
			XPGainedFX();
		}
	}

	/// <summary>
	/// Starts one bar fill pass. Without a level-up it fills from the saved percentage to the
	/// current one, e.g. 0.3 to 0.7 adds 0.4. With a level-up the first pass adds 1 − saved, e.g.
	/// 0.8 adds 0.2, and XPGainedFX then calls this again for a second pass from zero.
	/// </summary>
	public void XPFXLanded()
	{
		m_FXXPBarFlash.gameObject.SetActive(true);
		m_PlayerProfileXP.gameObject.SetActive(false);
		m_PlayerLevelProgressBar.GetComponent<UITintable>().StartCrossFade(ColorConstants.FromHex("#CF67F2"), 0.3f);
		XPFXCouroutine = true;

		if(LevelGained)
		{
			inbetweenValue = Mathf.Clamp01(1f - PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel()));
		}
		else
		{
			inbetweenValue = AccountLevelDB.GetExpPctToNextLevel() - PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel());
		}
	}

	/// <summary>
	/// Advances the fill over one second, as m_Timer is clamped to 1. When a level-up pass ends, it
	/// resets the timer, writes 0 to the saved percentage and starts the rollover pass; when the
	/// last pass ends, it shows the current XP text and stops Update from calling it again.
	/// </summary>
	void XPGainedFX()
	{
		if (m_Timer <= 1f)
		{
			m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);
			if (XPRollOver)
			{
				m_CurrentValue = inbetweenValue * m_Timer;
			}
			else
			{
				m_CurrentValue = (PlayerPrefs.GetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, AccountLevelDB.GetExpPctToNextLevel()) + (inbetweenValue * m_Timer));
			}
			Vector2 anchor = m_PlayerLevelProgressBar.rectTransform.anchorMax;
			anchor.x = m_CurrentValue;
			m_PlayerLevelProgressBar.rectTransform.anchorMax = anchor;

			if(m_Timer >= 1f)
			{
				m_PlayerProfileLevel.text = LocUtil.Localize("Text_LVL_Abreviated", BlitzHelper.currentUser.GetLevel());

				if (LevelGained && XPRollOver == false)
				{
					ZoopAnimation.ForceZoop(m_PlayerProfileLevel.gameObject, true);
					XPRollOver = true;
					LevelGained = false;
					m_Timer = 0f;
					m_CurrentValue = 0f;
					// Zeroing the saved fraction makes the second XPFXLanded call set
					// inbetweenValue to the full current percentage.
					PlayerPrefs.SetFloat(AccountLevelDB.S_PlayerPctToLevelBeforeBattle, 0f);
					XPFXLanded();
					return;
				}

				m_PlayerLevelProgressBar.GetComponent<UITintable>().StartCrossFade(ColorConstants.FromHex("#562EA4FF"), 0.1f);
				m_PlayerProfileXP.gameObject.SetActive(true);
				m_PlayerProfileXP.text = AccountLevelDB.GetExpTextToNextLevel();
				anchor.x = AccountLevelDB.GetExpPctToNextLevel();	
				m_PlayerLevelProgressBar.rectTransform.anchorMax = anchor;	
				XPFXCouroutine = false;		
			}
		}
	}
}
