/*
 * Shows the daily rewards calendar menu in the village and plays the reward collection sequence.
 * SetDailyRewardsResponse caches every server response and, when the response carries added items,
 * currency or units, stores it as pending and clears the shown flag. OnEnterVillage then queues
 * this menu once with that pending response. Setup hides both panels and starts SetupSequence,
 * which deserializes the reward JSON, picks the first-time or standard list, fills the rows, marks
 * missed days, saves the JSON and loads the summon key's hero. The first close after setup runs
 * DoRewardSequence instead, which animates today's row and waits for the reward screen before
 * really closing.
 */
using ServerObjects;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using I2.Loc;

public class menu_DailyRewards : GameMenu, IGameMenu
{
    public static string DAILY_REWARDS_REQUIRED_KEY_PROPERTY = "daily rewards required key";
    /// <summary>
    /// A response with totalDays at or below this uses the first-time calendar, and this also caps
    /// that calendar's row count.
    /// </summary>
    private static readonly int FIRST_TIME_DAY_COUNT = 7;
    private static readonly int DAY_COUNT = 18;

    /// <summary>
    /// Last response that granted something; it is not cleared once shown and is what
    /// DoRewardSequence and CheckIfCollected read.
    /// </summary>
    private static ServerObj_Response s_DailyRewardsResponse = null;
    /// <summary>
    /// Holds every response, with or without rewards.
    /// </summary>
    private static ServerObj_Response s_CachedResponse = null;
    /// <summary>
    /// Set once the menu is queued, so each rewarding response queues the menu at most once.
    /// </summary>
    private static bool s_DailyRewardsShown = false;

    [SerializeField] private ScrollBox rewardListStandard = null;
    [SerializeField] private ScrollBox rewardListFirstTime = null;

    [SerializeField] private GameObject panelStandard = null;
    [SerializeField] private GameObject panelFirstTime = null;

    [SerializeField] private RectTransform heroWindowStandard = null;
    [SerializeField] private RectTransform heroWindowFirstTime = null;

    [SerializeField] private GameObject[] m_MissedDayExMarks;

    private ScrollBox rewardList; // Reference to one of the two reward lists

    private bool firstTime;
    private float endTime;       // The time when the 
                                 //   daily rewards calendar resets.
    private int lastClaimedDay;

    /**
     * Determines if any daily rewards were actually
     * doled out. A null response counts as rewards given.
     */ 
    private static bool RewardsGiven(ServerObj_Response dailyRewardsResponse)
    {
        if (dailyRewardsResponse == null)
            return true;

        // The cast makes the unitsAdded test a plain reference check, bypassing any == overload on
        // its type.
        return (dailyRewardsResponse.itemsAdded != null ||
            dailyRewardsResponse.curAdded != null ||
            (object)dailyRewardsResponse.unitsAdded != null);
    }

	public static void SetDailyRewardsResponse (ServerObj_Response response)
	{
        s_CachedResponse = response;
		Debug.Log("Daily Rewards: Time to next " + TimeStringConverter.SecToString(response.remainingSecsUntilNextDay,TimeStringConverter.timeFormat.hourMinSec_Dashes));
        if(RewardsGiven(response))
        {
            Debug.Log("Daily Rewards: REWARD AVAILABLE!");
            // Clearing the flag re-arms OnEnterVillage for this new response.
            s_DailyRewardsResponse = response;
            s_DailyRewardsShown = false;
        }
	}

    public static ServerObj_Response GetDailyRewardsResponse()
    {
        return s_CachedResponse;
    }

    /// <summary>
    /// False from SetupSequence until the first close attempt, which then runs the reward sequence
    /// instead of closing.
    /// </summary>
    private bool isCloseable = true;

    public void Setup(ServerObj_Response dailyRewardsResponse)
    {
        // DeserializeyRewardJson later activates exactly one of these panels.
        panelStandard.SetActive(false);
        panelFirstTime.SetActive(false);

        StartCoroutine(SetupSequence(dailyRewardsResponse));
    }

    IEnumerator SetupSequence(ServerObj_Response dailyRewardsResponse)
    {
        // Both early exits close while isCloseable is still true, so no reward sequence runs.
        if (dailyRewardsResponse == null)
        {
            CloseMenu();
            yield break;
        }
        if (dailyRewardsResponse.dailyRewardJson.IsEmpty())
        {
            CloseMenu();
            yield break;
        }

		isCloseable = false;

        GSCharacter summonTarget = null;

        // Also sets firstTime, endTime, lastClaimedDay and rewardList and fills the rows, which
        // DoRewardSequence needs later.
        var jsonObj = DeserializeyRewardJson(dailyRewardsResponse);

        // Example: realDay 5 and dayClaimed 3 give 2, so marks 0 and 1 show and the rest hide;
        // zero or less hides all.
        var remainingDays = jsonObj.realDay - jsonObj.dayClaimed;

        for (int i = 0; i < m_MissedDayExMarks.Length; i++)
        {
            m_MissedDayExMarks[i].SetActive(i <= remainingDays - 1);
        }

        // Key leads to summon group, group to character; the hero is loaded only when that
        // character is found.
        var summonKey = GSStaticData<GSSummonKey>.ByID(jsonObj.GSSummonKeyID);
        var summonGroup = GSSummonGroup.BySummonGroupID(summonKey.summonGroupID);

        summonTarget = GSStaticData<GSCharacter>.ByID(summonGroup.characterID);

        // Stores the raw JSON under the preference key ResetTimerManager defines.
        BlitzPlayerPrefs.SetString(ResetTimerManager.dailyRewardPrefKey, dailyRewardsResponse.dailyRewardJson);

        Singleton<NotificationManager>.Instance.SetupDailyRewardNotification();

        if (summonTarget != null)
        {
            VillageManager.Instance.m_DailyRewardsHeroWindow.LoadHero(summonTarget);
        }
    }

    public IEnumerator DoRewardSequence()
    {
        // Reads the static pending response, not the one passed to Setup.
        bool rewardsGiven = RewardsGiven(s_DailyRewardsResponse);

        if(rewardsGiven)
        {
            yield return new WaitForSeconds(0.5f);
            // lastClaimedDay is 1-based, so day 3 plays the done-in animation on row 2 and waits
            // for it.
            yield return this.rewardList.GetItem(lastClaimedDay - 1).GetComponent<listItem_DailyRewards>().DoAnim(listItem_DailyRewards.AnimType.doneIn);

            // The completion callback sets this captured flag; the loop below checks it once per
            // frame.
            bool rewardsSequenceFinished = false;

            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen rewardSequenceScreen) =>
            {
                rewardSequenceScreen.Setup(s_DailyRewardsResponse, RewardSequenceScreen.Skintype.Treasure, () =>
                        {
                            rewardsSequenceFinished = true;
                        });
            });

            while(!rewardsSequenceFinished)
            {
                yield return null;
            }
        }

        // When started from CloseMenu the flag is already true, so this close takes the real
        // closing path.
        if (isCloseable)
        {
            CloseMenu();
        }
        //We need to reset so we dont get stuck in an infinite loop
        isCloseable = true;
    }


    public void ButtonClose()
    {
        CloseMenu();
    }

    public override void CloseMenu()
    {
        // The flag is flipped before starting the sequence so its own CloseMenu call closes
        // instead of restarting it.
        if (!isCloseable)
        {
            isCloseable = true;
            StartCoroutine(DoRewardSequence());
            return;
        }

        if (VillageManager.Instance != null && VillageManager.Instance.m_DailyRewardsHeroWindow != null)
        {
            VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(false);
        }

        base.CloseMenu();
    }

    void Update()
    {
        // endTime is the timestamp startTs plus totalLimitSecs; the countdown text is rebuilt
        // every frame.
        if(endTime >= 0)
        {
            VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetTimeText.text =  ScriptLocalization.TXT_UI_Map_RESETSIN + " <color=#e66767>" + TimeStringConverter.SecToString((int)DBTimeHelper.SecondsUntilTimestamp((int)endTime), TimeStringConverter.timeFormat.dayHourMinSec_Letters) + "</color>";
        }
    }

    /**
     *Takes in a daily reward ID and fills in the reawrds that the user have achieved thus far.
     */ 
    private void FillRewardSection(int dailyRewardID)
    {
        rewardList.Clear();
        
        List<DB.ItemDB.DailyItemReward> rewards = DB.ItemDB.GetDailyRewards(dailyRewardID);

        if (rewards == null)
        {
            Debug.LogError("NO DAILY REWARDS FOUND FOR DailyRewardID: " + dailyRewardID);
            return;
        }

        // Example: a standard calendar with 20 rewards shows 18 rows; a first-time one with 5
        // rewards shows 5.
        var total = (firstTime ? FIRST_TIME_DAY_COUNT : DAY_COUNT);

        int lastItemIndex = Mathf.Min(total, rewards.Count);

        for (var i = 0; i < lastItemIndex; i++)
        {
            // Row i is day i+1; with lastClaimedDay 3, rows 0 to 2 are collected and row 2 is
            // today.
            var isToday = lastClaimedDay == i + 1;
            bool isCollectedItem = i < lastClaimedDay;

            var gsItem = DB.ItemDB.GetItem(rewards[i].itemID);
            
            var itemList = DB.CraftingDB.FlattenItem(rewards[i].itemID);

			var itemCounts = DB.ItemDB.ItemCounts(itemList);

			// Uses the count of the reward's own ID within its flattened item list, or 1 if
			// absent.
			int itemCount = itemCounts.ContainsKey(gsItem.ID) ? itemCounts [gsItem.ID] : 1;

			var listItem = listItem_DailyRewards.Instantiate (
				               gsItem, itemCount, rewards [i].day, isToday, 
				               isCollectedItem, 
				               rewards [i].isBonus == 1);

            rewardList.AddItem(listItem.gameObject.GetComponent<RectTransform>());

            if (isToday) 
            {
                rewardList.GetItem(i).GetComponent<listItem_DailyRewards>().SetDisplayValues(true, false);
                isToday = false;
            }
		}

		var remainingSum = rewardList.GetCount() - lastClaimedDay;
		// Example: 3 claimed of 7 rows fills the bar to about 0.43, clamped to the 0–1 range.
		var progress = Mathf.Clamp((float)lastClaimedDay / rewardList.GetCount(), 0, 1);

        VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressText.text = lastClaimedDay + " / " + rewardList.GetCount();
        VillageManager.Instance.m_DailyRewardsHeroWindow.m_ProgressBar.fillAmount = progress;
    }

	private ResetTimerManager.DailyRewardJsonObject DeserializeyRewardJson(ServerObj_Response resp)
	{
        // Decides which list, panel and day cap the rest of the setup uses.
        firstTime = resp.totalDays <= FIRST_TIME_DAY_COUNT;

        Debug.Log("menu_DailyRewards.DeserializeyRewardJson: Total days: " + resp.totalDays + ", first time calendar: " + firstTime + ".");

		var jsonObj = JsonConvert.DeserializeObject<ResetTimerManager.DailyRewardJsonObject>(resp.dailyRewardJson);
		
		// Absolute reset time read by Update.
		endTime = jsonObj.startTs + resp.totalLimitSecs;
		lastClaimedDay = jsonObj.dayClaimed;

        VillageManager.Instance.m_DailyRewardsHeroWindow.gameObject.SetActive(true);

        // The first-time calendar hides the reset countdown panel and docks the hero window to its
        // own rect.
        if (firstTime)
        {
            rewardList = rewardListFirstTime;

            panelFirstTime.SetActive(true);

            VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetPanel.SetActive(false);
            VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowFirstTime);
        }
        else {
            rewardList = rewardListStandard;

            panelStandard.SetActive(true);

            VillageManager.Instance.m_DailyRewardsHeroWindow.m_ResetPanel.SetActive(true);
            VillageManager.Instance.m_DailyRewardsHeroWindow.m_HeroWindow.SetTargetRectTransform(heroWindowStandard);
        }

        // Runs only after rewardList and lastClaimedDay are set, since filling depends on both.
        FillRewardSection(jsonObj.dailyRewardID);
        
        return jsonObj;
	}

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(
                true /*bool active*/,
                false /*bool setBackButton*/,
                true /*bool set Info Button*/,
                true,
                true,
                true,
                true,
                true,
                true,
                false,
                ReadoutEvent.ReadoutCategory.defaulted); 
        }
    }

	public override void OnEnterVillage()
	{
        // Returning before setting the shown flag leaves the menu to be queued on a later entry.
        if (IntroTutorialManager.isTutorial)
        {
            return;
        }

        if (s_DailyRewardsResponse == null)
            return;
        if (s_DailyRewardsShown)
            return;

		// The local copy pins the response for the queued callback even if the static is replaced
		// before it runs.
		ServerObj_Response rewardsResponse = s_DailyRewardsResponse;
		VillageManager.MenuQueue.Add<menu_DailyRewards>(
			VillageManager.MenuType.Menu_DailyRewards,
			(menu_DailyRewards menu) => { menu.Setup(rewardsResponse); });
        s_DailyRewardsShown = true;
    }

	public void CheckIfCollected()
	{
        bool rewardsGiven = RewardsGiven(s_DailyRewardsResponse);
        if (rewardsGiven)
        {
            // Collects today's row as if its collect button were pressed, using the same 1-based
            // day to row mapping.
            this.rewardList.GetItem (lastClaimedDay - 1).GetComponent<listItem_DailyRewards> ().OnCollectButtonClicked ();
        }
	}
}
