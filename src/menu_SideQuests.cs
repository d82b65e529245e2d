/*
 * Drives the side-quest screen, which switches between a progress view of three quest slots, a
 * list of quests to pick from, and a team-select submenu. Setup runs once: it wires the buttons
 * and creates three slot frames whose callbacks lead back to the click handlers here, then forces
 * the progress view. Most handlers block input, ask the server or the side-quest manager for data,
 * and in the callback reload the slot frames or the pick list. The static currentSlot carries the
 * slot chosen for the list through team select to StartQuest. A coroutine counts down until the
 * pick list may be refreshed again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using DB;
using UnityEngine.Events;

public partial class menu_SideQuests : GameMenu ,  IGameMenu
{
	public enum ScreenState
	{
		progress,
		questList,
		teamSelect
	}

	public static Dictionary<int,string> slotDifficulty = new Dictionary<int, string>(){{0,"Easy"},{1,"Easy"},{2,"Easy"}};

	/// <summary>
	/// Slot the next accepted quest goes into; -1 means no unlocked slot is free, and StartQuest
	/// refuses to send then.
	/// </summary>
	public static int currentSlot = 0;
	public ScreenState currentState;

	public GameObject progressGO;
	public GameObject questListGO;
	public GameObject teamSelectGO;
	public GameObject refreshTimeGO;
	public GameObject refreshGO;
 
	public Text questRefreshText;
	public Text refreshTimeText;

	public Button progressButton;
	public Button questListButton;
	public Button refreshQuestButton;
	public Button backButton;

	public Image selectedProgressImage;
	public Image selectedQuestListImage;

	public GameObject QuestListItemPrefab;
	public GameObject questFramePrefab;

	public Transform QuestFrameSpawn;
	public Transform QuestListItemSpawn;

	[System.NonSerialized] public List<SideQuestFrame> questFrames = new List<SideQuestFrame>();
	[System.NonSerialized] public List<SideQuestListItem> questListItems = new List<SideQuestListItem>();

	public CanvasGroup questListCanvasGroup;

	private SideQuestFrame currentSelected;

	/// <summary>
	/// Static so that the static HasRequiredCharactersForTeamSelect can read the picks; it is
	/// assigned only in Setup, so that check needs Setup to have run.
	/// </summary>
	private static submenu_sideQuestTeamSelect teamSelect;

	float refreshSecondsRemaining = 0;

	/// <summary>
	/// Stays false until the first slot load returns; only that first load shows the small loading
	/// indicator.
	/// </summary>
	bool firstTimeLoad = false;

	[SerializeField] private GameObject m_ConfirmPopup;
	[SerializeField] private Text m_CostText;
	[SerializeField] private Text m_ConirmDesc;

	private UnityAction m_ConfirmCallback;

	private bool initialized;

	public void Setup()
	{
		// Repeat calls stop here; without this, every call would add another listener to each
		// button and create three more frames.
		if (initialized) return;

		questListCanvasGroup.alpha = 0f;
		initialized = true;

		m_ConfirmPopup.SetActive(false);

		progressButton.onClick.AddListener(delegate
		{ 
			ClickedProgressButton();
		});

		questListButton.onClick.AddListener(delegate
		{ 
			ClickedQuestListButton();
		});

		refreshQuestButton.onClick.AddListener(delegate
		{
			PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_UI_SideQuests_RefreshQuests.ToUpper (), ScriptLocalization.TXT_SCRIPTS_SideQuests_RefreshQuestsAreYouSure,(bool result) => 
			{
				if(result)
				{
					RefreshSideQuestsToPickFrom();
				}
			});
		});
		teamSelect = teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();

		//Init 3 slots
		for (int i = 0; i < 3; i++)
		{
			// Frames are created in slot order, so questFrames[i] has slotNumber i, which
			// LoadUserSideQuests and GetOpenQuestSlot rely on.
			GameObject tGO = (GameObject) Instantiate(questFramePrefab);
			tGO.transform.SetParent(QuestFrameSpawn, false);
			tGO.transform.localPosition = Vector3.zero;

			SideQuestFrame framePiece = tGO.GetComponent<SideQuestFrame>();

			framePiece.pickQuestButtonCb     = ClickedPickQuestButton;
			framePiece.openChestButtonCb     = ClickedOpenChestButton;
			framePiece.failButtonCb          = ClickedFailButton;
			framePiece.speedUpButtonCb       = ClickedSpeedUpButton;
			framePiece.progressCb            = ClickedProgressButton;

			framePiece.canvasGroup.alpha  = 0f;

			questFrames.Add(framePiece);

			framePiece.slotNumber = i;
		} 

		// The state is set to something other than progress so that the check in
		// ClickedProgressButton passes and the first slot load runs.
		currentState = ScreenState.teamSelect;
		refreshGO.gameObject.SetActive(false);
		ClickedProgressButton();
	}

	void ClickedGOButton(ServerObjects.UserSideQuest selectedUserSideQuest)
	{
		// Does nothing when every unlocked slot already holds a quest.
		if (AreQuestSlotsFull()) return;

		LoadingManager.Instance.EnableInputBlocker(); 
		LoadingManager.Instance.DisableInputBlocker();
		Debug.Log("Now to assign heros on team Select!");
		progressGO.SetActive(false);
		questListGO.SetActive(false);
		teamSelectGO.SetActive(true);

		if (teamSelect != null)
		{
			currentState = ScreenState.teamSelect;
			teamSelect.Initialize(selectedUserSideQuest);
			// The fight button of the submenu calls StartQuest, which uses the currentSlot chosen
			// earlier.
			teamSelect.fightButtonCb = StartQuest;
		} 
	}

	void ClickedPickQuestButton(int slot)
	{
		Debug.Log("Pick Quest Button "+slot);
		currentSlot = slot;
		// Passing the slot stops ClickedQuestListButton from picking the first open slot instead.
		ClickedQuestListButton(true, slot);
	}

	void ClickedSpeedUpButton(int ID)
	{
		Debug.Log("Speedup Button " + ID);
		LoadingManager.Instance.ShowSmallLoad(.8f);
		LoadingManager.Instance.EnableInputBlocker();
		 
		// The loading indicator and input blocker are cleared once a response arrives, whatever
		// it is.
		ServerManager.Instance.SendMSG_hurrySideQuest(ID, resp =>
		{					 
			if (resp != null)
			{
				// Only on success are the notifications updated and the progress view forced to
				// reload; both failure paths just release the loader and blocker.
				if (resp.success)
				{
					Debug.Log("We had enough crowns and made it!");
					AlertManager.UpdateSideQuestNotifications( resp.sideQuests);

					LoadingManager.Instance.HideSmallLoad();
					LoadingManager.Instance.DisableInputBlocker();

					if(resp.sideQuests != null)
						Singleton<AnalyticsManager>.Instance.DoSideQuestEnd(resp.sideQuests.FirstOrDefault(x => x.ID == ID));
					// forceReload is needed because the screen is normally already in the progress
					// state, where a plain call does nothing.
					ClickedProgressButton(true,true);
				}
				else
				{
					Debug.Log("Speed up request failed!");
					LoadingManager.Instance.HideSmallLoad();
					LoadingManager.Instance.DisableInputBlocker();
				}
			}
			else
			{
				LoadingManager.Instance.HideSmallLoad();
				LoadingManager.Instance.DisableInputBlocker();
			}
		});
	}

	void ClickedOpenChestButton(ServerObjects.UserSideQuest userSideQuest, string difficulty)
	{
		// This method releases the blocker only on its failure paths; a successful collect leaves
		// it on while the reward screen runs.
		LoadingManager.Instance.EnableInputBlocker();

		RewardSequenceScreen.Skintype skinToUse = RewardSequenceScreen.Skintype.Corbie;
		// "Hard" and "Medium" choose their own skins; any other value, including "Easy" or null,
		// falls to Corbie.
		switch (difficulty)
		{
			case "Hard":
				skinToUse = RewardSequenceScreen.Skintype.Hard;
				break;
			case "Medium":
				skinToUse = RewardSequenceScreen.Skintype.Medium;
				break;
			default:
				skinToUse = RewardSequenceScreen.Skintype.Corbie;
				break;
		}


		Debug.Log("Open Chest Button for " + userSideQuest.slot + " ID = " + userSideQuest.ID);
		ServerManager.Instance.SendMSG_collectSideQuest(userSideQuest.ID,resp =>
		{					 
			if (resp != null)
			{
				if (resp.success)
				{
					Debug.Log("We successfully collected a quest");
					AlertManager.Get().ClearNotification(userSideQuest.ID,AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.SideQuest);

					SideQuestDB.SideQuest questDB = SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);

					//open after quest reward screen
					if (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_RewardSequence))
					{
						VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate (RewardSequenceScreen menu)
						{
							menu.Setup(resp, skinToUse,()=>
							{
								Debug.Log("End of reward sequence refreshing progress");
								ClickedProgressButton(true, true);
							}, questDB);
						});
					}


					// The quest manager is told of the completion whether or not the reward screen
					// was opened.
					QuestManager.Instance.OnSideQuestComplete(userSideQuest);

				}
				else
				{
					Debug.Log("Unsuccessfyl in collecting a quest");
					LoadingManager.Instance.DisableInputBlocker();
				}
			}
			else
			{
				LoadingManager.Instance.DisableInputBlocker();
			}
		});
	}

	/// <summary>
	/// Clears a failed quest from its slot with the same collect request and then offers the pick
	/// list for that slot; unlike the chest path, it sets no input blocker and ignores a null
	/// response.
	/// </summary>
	void ClickedFailButton(ServerObjects.UserSideQuest userSideQuest)
	{
		Debug.Log("Open Chest Button for " + userSideQuest.slot + " ID = " + userSideQuest.ID);
		ServerManager.Instance.SendMSG_collectSideQuest(userSideQuest.ID,resp =>
		{					 
			if (resp != null)
			{
				if (resp.success)
				{
					Debug.Log("We successfully collected a quest");
					AlertManager.UpdateSideQuestNotifications( resp.sideQuests);
					//make the quest list pop up 
					ClickedQuestListButton(true,userSideQuest.slot);
				}
				else
				{
					Debug.Log("Unsuccessfyl in collecting a quest");
				}
			}
		});
	}

	/// <summary>
	/// Switches to the progress view unless it is already showing, and forceReload overrides that
	/// check; refresh decides whether the slot frames are reloaded.
	/// </summary>
	void ClickedProgressButton(bool refresh = true, bool forceReload = false)
	{
		if (forceReload || currentState != ScreenState.progress)
		{
			currentState = ScreenState.progress;

			progressGO.SetActive(true);
			questListGO.SetActive(false);
			selectedProgressImage.enabled = true;
			selectedQuestListImage.enabled = false;

			if (refresh)
			{
				LoadUserSideQuests();
			}
		}
	}

	void ClickedQuestListButton(bool refresh = true,int slot =-1)
	{
		// There is no force flag, so a call while the list is already showing is ignored, along
		// with the slot passed in.
		if (currentState != ScreenState.questList)
		{
			currentState = ScreenState.questList;

			progressGO.SetActive(false);
			questListGO.SetActive(true);
			selectedProgressImage.enabled = false;
			selectedQuestListImage.enabled = true;


			// A slot of -1 falls back to the first open unlocked slot, which may itself be -1 when
			// none is free.
			currentSlot = slot > -1 ? slot : GetOpenQuestSlot();

			if (refresh)
			{
				LoadUserSideQuests();
				LoadSideQuestsToPickFrom();
			}

		}
	}

	/// <summary>
	/// Returns the first frame in creation order that is empty and whose slot is unlocked at the
	/// user's level, or -1; the feature key uses the 1-based slot, so slotNumber 1 checks "side
	/// quest slot 2".
	/// </summary>
	public int GetOpenQuestSlot()
	{
		foreach (var questslot in questFrames)
		{
			if (questslot.currentUserSideQuest == null && BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quest slot " + (questslot.slotNumber + 1)))
			{
				return questslot.slotNumber;
			}
		}

		return -1;
	}

	void LoadUserSideQuests()
	{
		if (!firstTimeLoad)
		{
			LoadingManager.Instance.ShowSmallLoad(.6f);
		}
		LoadingManager.Instance.EnableInputBlocker();
		bool[] FailsOnNull = new bool[3];
		Singleton<SideQuestManager>.Instance.GetSideQuests(delegate(List<ServerObjects.UserSideQuest> userSideQuests)
		{
			LoadingManager.Instance.DisableInputBlocker();
			if (userSideQuests != null)
			{
				for (int i = 0; i < 3; i++)
				{
					// Each of slots 0 to 2 takes the quest whose slot field matches, and a slot
					// with no match is shown empty; a null list empties all three.
					ServerObjects.UserSideQuest userSideQuest = userSideQuests.Find(x => x.slot == i);
					if (userSideQuest == null)
					{
						questFrames[i].Initialize(null, this);
					}
					else
					{
						questFrames[i].Initialize(userSideQuest, this);
					}

					questFrames[i].canvasGroup.alpha = 1;

				}
			}
			else
			{
				for (int i = 0; i < 3; i++)
				{
					questFrames[i].Initialize(null, this);
					questFrames[i].canvasGroup.alpha = 1;
				}
			}

			if (!firstTimeLoad)
			{
				LoadingManager.Instance.HideSmallLoad();
				firstTimeLoad = true;
			}

			// The tutorial check runs after every slot load, once the frames show the current
			// quests.
			IntroTutorialManager.ConditionalTutorialsCheck();
		});
	}

	void LoadSideQuestsToPickFrom()
	{
		LoadingManager.Instance.EnableInputBlocker();

		Singleton<SideQuestManager>.Instance.GetSideQuestsToPickFrom(delegate (List<ServerObjects.UserSideQuest> userSideQuests)
		{
			LoadSideQuests(userSideQuests);

			// The list stays invisible from Setup until the first pick-list response arrives.
			questListCanvasGroup.alpha = 1f;
			LoadingManager.Instance.DisableInputBlocker();
		});
	}

	public void RefreshSideQuestsToPickFrom()
	{
		Debug.Log("RefreshSideQuestsToPickFrom********** ");

		LoadingManager.Instance.EnableInputBlocker();

		ServerManager.Instance.SendMSG_refreshQuestsToPickFrom(resp =>
		{
			// A null response only releases the blocker and leaves the list as it is; otherwise
			// the list is rebuilt and the timer is restarted from the server's last-refresh value.
			if (resp != null)
			{
				LoadSideQuests(resp.sideQuests);
				Singleton<SideQuestManager>.Instance.RefreshTimer(resp.sideQuestLastRefresh);
				StartCoroutine(PrintTime());
			}
			LoadingManager.Instance.DisableInputBlocker();
		});
	}

	/// <summary>
	/// Loads side quests into the pick quest list
	/// </summary>
	/// <param name="userSideQuests"></param>
	public void LoadSideQuests(List<ServerObjects.UserSideQuest> userSideQuests)
	{
		// The countdown starts whenever the manager's stored value is positive; PrintTime ends at
		// once if that moment has already passed.
		if (Singleton<SideQuestManager>.Instance.refreshSecondsRemaining > 0)
		{
			StartCoroutine(PrintTime());
		}

		// A null list keeps the current items, while any other list, even an empty one, destroys
		// every item and rebuilds.
		if (userSideQuests != null)
		{
			foreach (var qItem in questListItems)
			{
				if (qItem != null)
				{
					Destroy(qItem.gameObject);
				}
			}
			questListItems.Clear();

			bool hasGoquest = false;
			foreach (ServerObjects.UserSideQuest userSideQuest in userSideQuests)
			{
				if (userSideQuest != null)
				{
					SideQuestDB.SideQuest go = SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
					if (go == null)
					{
						Debug.LogError("A Quest in UserSideQuests does not exist!");
						// A quest missing from the database gets no list item and does not count
						// toward the GoChallenge check.
						continue;
					}
					if(go.type == (int)SideQuestType.GoChallenge)
					{
						hasGoquest = true;
					}

					GameObject tGO = (GameObject) Instantiate(QuestListItemPrefab);
					tGO.transform.localScale = Vector3.one;
					tGO.transform.SetParent(QuestListItemSpawn, false);

					SideQuestListItem quest = tGO.GetComponent<SideQuestListItem>();

					if (quest != null)
					{
						quest.Initialize(userSideQuest);
						quest.buttonClickCb = ClickedGOButton;
						questListItems.Add(quest);
					}
				}
				else
				{
					Debug.LogError("A Quest in UserSideQuests does not exist!");
				}
			}
			// The refresh button is shown only when no listed quest is of the GoChallenge type.
			refreshGO.gameObject.SetActive(!hasGoquest);

		}
		else
		{
			Debug.Log("userSideQuests is NULL! so no reloading");
		}
	}

	public void StartQuest(ServerObjects.UserSideQuest userSideQuest)
	{
		if (currentSlot == -1)
		{
			Debug.Log("Cannot selected a quest when all slots are full!");
			return;
		}

		List<int> unitIDs = teamSelect.GetHeroIDsForQuest();

		if (unitIDs != null)
		{
			List<int> unitsIds = teamSelect.GetHeroIDsForQuest();

			// The sum of the picked units' display power is sent with the request; for example,
			// units of 120 and 80 send 200.
			float displayPowerSum = unitsIds.Sum(x => BlitzHelper.currentUser.units[x].displayPower);

			ServerManager.Instance.SendMSG_acceptSideQuest(userSideQuest.ID, unitsIds.ToArray(), displayPowerSum, currentSlot, resp =>
			{
				// The start is logged to analytics before the result is checked, so it is logged
				// on failure too.
				Singleton<AnalyticsManager>.Instance.DoSideQuestStart(userSideQuest,unitsIds);

				if (resp != null && resp.success)
				{ 
					teamSelect.ClearUnitIDs();
					ClickedProgressButton(true,true);
				}
				else
				{
					Debug.Log("Something went wrong :(");
				}
				// Team select is hidden either way; on failure the state stays teamSelect, because
				// no view switch happens.
				teamSelectGO.SetActive(false);
			});
		}
		else
		{
			Debug.LogError("Trying to send in IDS with 0!");
		}
	}

	/// <summary>
	/// Ignored during the tutorial; otherwise it steps back one level: progress closes the menu,
	/// the list returns to progress, and team select returns to the list.
	/// </summary>
	public void ClickBackButton()
	{
		if (IntroTutorialManager.isTutorial)
		{
			return;
		}

		if (currentState == ScreenState.progress)
		{
			CloseMenu();
		}
		else if (currentState == ScreenState.questList)
		{
			ClickedProgressButton();
		}
		else if (currentState == ScreenState.teamSelect)
		{
			teamSelect.ClearUnitIDs();
			teamSelectGO.SetActive(false);
			// refresh false keeps the current list rather than fetching it again.
			ClickedQuestListButton(false);
		} 
	}

	/// <summary>
	/// Checks the current picks against the quest. It returns false if the quest is unknown or
	/// every pick is -1, and true if the quest has no requirements. Otherwise requirement i must be
	/// met by the unit at pick position i, for the first min(reqs.Count, heroCount) requirements.
	/// For example, with reqs [affinity, classID 3] and heroCount 2, pick 1 must have class 3. A
	/// pick whose ID is not among the user's units fails, and requirement types other than affinity
	/// and classID pass.
	/// </summary>
	public static bool HasRequiredCharactersForTeamSelect(ServerObjects.UserSideQuest userSideQuest)
	{
		SideQuestDB.SideQuest quest = SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
		if (quest == null) 
			return false;

		int unitCount = 0;
		for(int i = 0; i < teamSelect.m_SelectedUnits.Length; ++i)
		{
			if(teamSelect.m_SelectedUnits[i] == -1)
			{
				++unitCount;
			}
		}

		if(unitCount ==teamSelect.m_SelectedUnits.Length)
		{
			return false;
		}

		if(quest.reqs == null || quest.reqs.Count == 0)
		{
			return true;
		}

		for (int i = 0; i < quest.reqs.Count && i < quest.heroCount; ++i)
		{
			Character charWithReq = null;
			BlitzHelper.currentUser.units.TryGetValue(teamSelect.m_SelectedUnits[i],out charWithReq);
			if(charWithReq == null)
			{
				return false;
			}

			if(quest.reqs[i].type == "affinity")
			{
				if(charWithReq.affinity != quest.reqs[i].valueAsString)
					return false;
			}
			else if(quest.reqs[i].type == "classID")
			{
				if(charWithReq.classID != quest.reqs[i].valueAsInt)
					return false;
			}
		} 
		return true;
	}

	/// <summary>
	/// Checks the whole available list for each requirement separately. Nothing is removed once
	/// matched, so one hero can meet several requirements, and unknown requirement types pass.
	/// </summary>
	public static bool HasRequiredCharactersForSideQuest(ServerObjects.UserSideQuest userSideQuest, List<Character> availableHeroes)
	{
		
		SideQuestDB.SideQuest quest = SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
		if (quest == null)
			return false;

		if (quest.reqs == null || quest.reqs.Count == 0)
		{
			return true;
		}
		 
		for (int i = 0; i < quest.reqs.Count; ++i)
		{
			Character charWithReq = null;
			//Listen we could have just coded in the two requirements but
			//this if cool for people to attach a strange req w/out bothering the client writer
			if(quest.reqs[i].type == "affinity")
			{
				charWithReq = availableHeroes.FirstOrDefault(x => x.affinity == quest.reqs[i].valueAsString);

				if(charWithReq == null)
					return false;

				if(charWithReq.affinity != quest.reqs[i].valueAsString)
					return false;
			}
			else if(quest.reqs[i].type == "classID")
			{
				charWithReq = availableHeroes.FirstOrDefault(x => x.classID == quest.reqs[i].valueAsInt);

				if(charWithReq == null)
					return false;

				if(charWithReq.classID != quest.reqs[i].valueAsInt)
					return false;
			} 

		}

		return true;
	}

	/// <summary>
	/// Unlocked slots start at 1 and gain one each for the slot 2 and slot 3 unlock levels. At a
	/// level that unlocks slot 2 but not slot 3, two cached quests mean full. A null cache counts
	/// as not full.
	/// </summary>
	public static bool AreQuestSlotsFull()
	{
		List<ServerObjects.UserSideQuest> currentQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();

		if (currentQuests == null)
		{
			return false;
		}

		int maxQuestSlots = 1;
		if(BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quest slot 2"))
		{
			maxQuestSlots++;
		}
		if(BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quest slot 3"))
		{
			maxQuestSlots++;
		}
	
		return currentQuests.Count >= maxQuestSlots;
	}


	public static void RewardChestClicked(SideQuestDB.SideQuest quest)
	{
		if (quest != null)
		{
			List<CraftingDB.QuantityChanceItem> qcItems = CraftingDB.FlattenItemQC(quest.rewardItemID);
			// Items in the Plans category are left out of the tooltip.
			List<CraftingDB.QuantityChanceItem> qcItemsNoBlueprint = qcItems.Where(x => x.item.category != (int)ItemCategory.Plans).ToList();

			if (qcItemsNoBlueprint != null)
			{
				RewardTooltip.Get().currentSideQuest = quest;
				RewardTooltip.Get().OpenTooltip(qcItemsNoBlueprint);
			}
		}
	}

	/// <summary>
	/// Greys and disables the refresh button while the time left, taken as the manager's value
	/// minus the current database timestamp, stays positive. The label is redrawn only when the
	/// rounded-up whole second changes; for example, 90.4 seconds becomes 91 and redraws once the
	/// value drops to 90. At zero the label, the button and its saved colour are restored.
	/// </summary>
	IEnumerator PrintTime()
	{
		questRefreshText.gameObject.SetActive(false);
		refreshTimeGO.SetActive(true);
		Image buttonImage = refreshQuestButton.GetComponent<Image>();
		Color previous = buttonImage.color;
		buttonImage.color = ColorConstants.buttonGrey;
		refreshQuestButton.enabled = false;

		refreshSecondsRemaining = Singleton<SideQuestManager>.Instance.refreshSecondsRemaining - DBTimeHelper.GetCurrentDBTimestamp();
		float previousSeconds = 0;
		while(refreshSecondsRemaining >0)
		{
			refreshSecondsRemaining = Singleton<SideQuestManager>.Instance.refreshSecondsRemaining - DBTimeHelper.GetCurrentDBTimestamp();
		
			int totalSeconds = (int)Mathf.CeilToInt(refreshSecondsRemaining);
			if(previousSeconds != totalSeconds)
			{
				previousSeconds = totalSeconds;
				refreshTimeText.text = TimeStringConverter.SecToString((int)refreshSecondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
			}	
			yield return null;
		}
		questRefreshText.gameObject.SetActive(true);
		refreshTimeGO.SetActive(false);
		refreshQuestButton.enabled = true;
		buttonImage.color = previous;
		yield break;
	}

	/// <summary>
	/// Stores the action for ConfirmSkip and shows the cost both as a number and inside the
	/// localized description.
	/// </summary>
	public void SkipConfirmation(UnityAction action, float cost)
	{
		m_ConfirmCallback = action;

		m_ConfirmPopup.SetActive(true);
		m_CostText.text = cost.ToString();
		LocUtil.LocalizeAndAssignText(m_ConirmDesc, "Text_Skip_Confirm_Desc", new object[] { cost.ToString() });
	}

	public void ConfirmSkip()
	{
		// Needs SkipConfirmation to have stored an action first, since invoking a null delegate
		// throws before the popup is hidden.
		this.m_ConfirmCallback();
		m_ConfirmPopup.SetActive(false);
	}

	public void CancelSkip()
	{
		// The stored action is kept, so a later confirm without a new SkipConfirmation call would
		// run it again.
		m_ConfirmPopup.SetActive(false);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true,false,true);
		}
	}
}
