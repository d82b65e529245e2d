/*
 * Drives one side-quest slot in the menu. Initialize picks one of five looks from the player's
 * level and the quest's collected, complete and won flags: locked, empty, in progress, failed or
 * ready. SetState then shows the matching panels and any experience-event banners. Update calls
 * UpdateTimeRemaining every frame until stopUpdate is set. That method refreshes the progress bar,
 * countdown and speed-up cost, and once the end timestamp has passed it sends one completion
 * request. The click handlers only forward to callbacks assigned from outside, and slotNumber
 * should hold the slot index before Initialize, since the unlock lookup and the chest difficulty
 * both read it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DB;
using Core;
using ServerObjects;
using Core.Extensions;
using System;

public class SideQuestFrame : MonoBehaviour
{
  /// <summary>
  /// Quest shown in this slot, or null for an empty slot; the timer and the click handlers read its
  /// ID, endTS and sideQuestID.
  /// </summary>
  public UserSideQuest currentUserSideQuest;
  /// <summary>
  /// Set by Initialize; only SpeedUpClicked uses it, to ask for skip confirmation.
  /// </summary>
  menu_SideQuests m_Controller;
  public string difficulty;

  public GameObject inProgress;
  public GameObject failed;
  public GameObject ready;
  public GameObject empty;
  public GameObject locked;
  public MapHeroPanel[] slotHero;
  public Text questTitleText;
  public Text speedUpCostText;
  /// <summary>
  /// When zero or above, SetCostText uses this as the speed-up cost instead of the time-based cost;
  /// the default -1 turns it off.
  /// </summary>
  public int tutorialFixedcost = -1;
  /// <summary>
  /// Unrounded cost from the last SetCostText call; the displayed text and the confirmation round
  /// it up.
  /// </summary>
  public float cost;

  public Text timeLeftText;
  public Text levelUnlockText;
  /// <summary>
  /// Zero-based slot index, -1 until assigned; the unlock lookup adds one, so slot 0 reads "side
  /// quest slot 1".
  /// </summary>
  public int slotNumber = -1;

  public GameObject background;
  public SpriteSwapper backgroundImage;
  public SpriteSwapper chestImage;
  public Image progressBarImage;
  public Button speedUpButton;
  public Button failedButton;
  public Button openChestButton;
  public Button pickQuestButton;
  public Button progressBarButton;
  public Button rewardChestButton;
  /// <summary>
  /// Both values are in seconds; duration is the quest's hours times 3600, so the bar fill 1 -
  /// remaining/duration rises from 0 at start to 1 at the end.
  /// </summary>
  public float secondsRemaining;
  public float duration;
  /// <summary>
  /// Set when the countdown reaches zero so Update stops polling and the completion request goes
  /// out once; the in-progress branch of Initialize clears it.
  /// </summary>
  bool stopUpdate;

  /// <summary>
  /// Assigned by the owning menu; the click handlers check their callback for null before calling
  /// it.
  /// </summary>
  public System.Action<int> pickQuestButtonCb;
  public System.Action<UserSideQuest> failButtonCb;
  public System.Action<int> speedUpButtonCb;
  public System.Action<UserSideQuest, string> openChestButtonCb;
  /// <summary>
  /// Invoked with (true, true) after the server confirms completion.
  /// </summary>
  public System.Action<bool, bool> progressCb;

  public CanvasGroup canvasGroup;

  /// <summary>
  /// Keys are area names with spaces removed; GetBackground returns null for any area not listed.
  /// </summary>
  public Dictionary<string, string> backgrounds = new Dictionary<string, string> {
    { "Caerholme" , "QuestBg_Caerholme" },
    { "DesertofFangs" , "QuestBg_DesertOfFangs" },
    { "Fenlands" , "QuestBg_Fenlands" },
    { "HowlingPeaks" , "QuestBg_HowlingPeaks" },
    { "Ibrim" , "QuestBg_Ibrim" },
    { "Skein" , "QuestBg_Skein" },
    { "Solumnia" , "QuestBg_Solumnia" },
    { "StormfurBay" , "QuestBg_StormfurBay" },
    { "Trelis" , "QuestBg_Trelis" },
    { "Tumbledowns" , "QuestBg_Tumbledowns" },
    { "Underroads" , "QuestBg_Underroads" },
  };

  /// <summary>
  /// Paired by index with m_EventTexts; every loop over them stops at the shorter list's length.
  /// </summary>
  public List<GameObject> m_EventBanners;
  public List<Text> m_EventTexts;

  /// <summary>
  /// The first matching branch wins, checked in order: locked when the level is too low, empty when
  /// there is no quest or it was collected, in progress, failed (complete, not won) and ready
  /// (complete and won). A quest with won 1 and complete 0 matches no branch and leaves the panels
  /// as they were.
  /// </summary>
  public void Initialize(UserSideQuest userSideQuest, menu_SideQuests cont)
  {
    m_Controller = cont;
    currentUserSideQuest = userSideQuest;

    for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++)
    {
      m_EventBanners[i].SetActive(false);
      m_EventTexts[i].gameObject.SetActive(false);
    }

    int unlock = GSLevelUnlock.ByFeature("side quest slot " + (slotNumber + 1));
    if (BlitzHelper.currentUser.GetLevel() < unlock)
    {
      SetState(false, false, false, false, true);
      // Gives, for example, "LEVEL 12", a newline, then "REQUIRED", from localized words
      // upper-cased.
      LocUtil.AssignText(levelUnlockText, I2.Loc.ScriptLocalization.TXT_UI_Generic_Level.ToUpper() + " " + unlock + "\n" + I2.Loc.ScriptLocalization.TXT_UI_Generic_Required.ToUpper());
      background.SetActive(false);
    }
    else if (userSideQuest == null)
    {
      SetState(true, false, false, false, false);
      background.SetActive(false);
    }
    else if (userSideQuest.collected == 1)
    {
      SetState(true, false, false, false, false);
      background.SetActive(false);
    }
    else if (userSideQuest.won == 0 && userSideQuest.complete == 0)
    {
      SetState(false, true, false, false, false);
      SideQuestDB.SideQuest q = SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
      // Hours to seconds, e.g. a 4-hour quest gives 14400.
      this.duration = q.duration * 60 * 60;
      // Spaces are stripped to match the backgrounds keys, e.g. "Howling Peaks" becomes
      // "HowlingPeaks".
      var areaName = q.area.Replace(" ", string.Empty);
      backgroundImage.SetSprite(GetBackground(areaName));
      background.SetActive(true);
      questTitleText.text = q.localizedName;
      // Example: an endTS 1000 seconds ahead with a duration of 14400 gives a fill of 1 -
      // 1000/14400, about 0.93.
      this.secondsRemaining = userSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp();
      progressBarImage.fillAmount = 1 - (secondsRemaining / duration);
      stopUpdate = false;
      // The cost depends on secondsRemaining, so it must be computed after the line above.
      SetCostText();
      SetInProgressHeroes();
    }
    else if (userSideQuest.complete == 1 && userSideQuest.won == 0)
    {
      SideQuestDB.SideQuest q = SideQuestDB.GetSideQuestById(userSideQuest.sideQuestID);
      SetState(false, false, true, false, false);
      var areaName = q.area.Replace(" ", string.Empty);
      backgroundImage.SetSprite(GetBackground(areaName));
      background.SetActive(true);
      this.secondsRemaining = 0;
    }
    else if (userSideQuest.complete == 1 && userSideQuest.won == 1)
    {
      SetState(false, false, false, true, false);
      background.SetActive(false);
      // The chest sprite follows the difficulty stored for this slot in
      // menu_SideQuests.slotDifficulty.
      SetDifficultyChest();
      this.secondsRemaining = 0;
    }
  }

  /// <summary>
  /// Each flag shows or hides its panel, and panels left unassigned are skipped. The banners are
  /// reset first, then lit again only in the in-progress or ready state, and only for an event
  /// whose QuestXP multiplier is not about 1.
  /// </summary>
  public void SetState(bool _empty, bool _inprogress, bool _failed, bool _ready, bool _locked)
  {
    for (int i = 0; i < m_EventBanners.Count && i < m_EventTexts.Count; i++)
    {
      m_EventBanners[i].SetActive(false);
      m_EventTexts[i].gameObject.SetActive(false);
    }

    if (empty != null)
    {
      empty.SetActive(_empty);
    }

    if (inProgress != null)
    {
      if (_inprogress)
      {
        // Shown through ZoopAnimation.StartZoop rather than SetActive(true); the hidden case still
        // uses SetActive(false).
        ZoopAnimation.StartZoop(inProgress, true);

        var events = GSExpEvent.GetSchedulablesForCurrentDate();
        foreach (ExpEvent evnt in events)
        {
          // Every event with a multiplier other than 1 lights all banners, and with several such
          // events the last one's text stays.
          if (!evnt.QuestXP.Approximately(1f))
          {
            for (int j = 0; j < m_EventBanners.Count && j < m_EventTexts.Count; j++)
            {
              m_EventBanners[j].SetActive(true);
              m_EventTexts[j].gameObject.SetActive(true);
              m_EventTexts[j].text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", evnt.QuestXP);
            }
          }
        }
      }
      else
      {
        inProgress.SetActive(false);
      }
    }

    if (failed != null)
    {
      failed.SetActive(_failed);
    }

    if (ready != null)
    {
      ready.SetActive(_ready);
      if (_ready)
      {
        var events = GSExpEvent.GetSchedulablesForCurrentDate();
        foreach (ExpEvent evnt in events)
        {
          // Unlike the in-progress branch, this one also needs a running period. Each event either
          // shows or hides all banners, so the last event in the list decides what stays visible.
          var period = evnt.CurrentlyRunningPeriod();
          if (period != null && !evnt.QuestXP.Approximately(1f))
          {
            for (int j = 0; j < m_EventBanners.Count && j < m_EventTexts.Count; j++)
            {
              m_EventBanners[j].SetActive(true);
              m_EventTexts[j].gameObject.SetActive(true);
              m_EventTexts[j].text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", evnt.QuestXP);
            }
          }
          else
          {
            for (int j = 0; j < m_EventBanners.Count && j < m_EventTexts.Count; j++)
            {
              m_EventBanners[j].SetActive(false);
              m_EventTexts[j].gameObject.SetActive(false);
            }
          }
        }
      }
    }

    if (locked != null)
    {
      locked.SetActive(_locked);
    }
  }

  string GetBackground(string areaName)
  {
    if (backgrounds.ContainsKey(areaName))
    {
      return backgrounds[areaName];
    }
    return null;
  }

  /// <summary>
  /// Fills one slotHero panel per unit ID on the quest, using the matching user unit's class and
  /// power, or class -1 and power 0 when that entry is null. Power labels are hidden on every
  /// filled panel.
  /// </summary>
  void SetInProgressHeroes()
  {
    Debug.Log("SetinProgressHeroes()");
    if (currentUserSideQuest.units != null)
    {
      Debug.Log("userSideQuest.units.length = " + currentUserSideQuest.units.Length);
      int lastHeroex = 0;
      for (int i = 0; i < currentUserSideQuest.units.Length; i++)
      {
        Debug.Log("inside i = " + i);
        lastHeroex = i;
        Character c = BlitzHelper.currentUser.units[currentUserSideQuest.units[i]];
        int representativeClass = -1;
        float p = 0f;
        if (c != null)
        {
          representativeClass = c.classID;
          p = c.power;
        }
        else
        {
          Debug.Log("Character not found! SetInProgressHeroes()");
        }
        slotHero[i].gameObject.SetActive(true);
        slotHero[i].SimpleSetUp(representativeClass, p);
        slotHero[i].m_HeroPower.transform.parent.gameObject.SetActive(false);
      }
      // Assumes six hero panels; e.g. three units fill indices 0 to 2 and this hides 3 to 5.
      for (int i = lastHeroex + 1; i < 6; i++)
      {
        slotHero[i].gameObject.SetActive(false);
      }
    }
    else
    {
      print("userSideQuest units is null!");
    }
  }

  /// <summary>
  /// Remaining time is recomputed from endTS and the DB clock on every call rather than counted
  /// down locally, so the display stays tied to server time.
  /// </summary>
  void UpdateTimeRemaining()
  {
    if (currentUserSideQuest == null) return;
    this.secondsRemaining = currentUserSideQuest.endTS - DBTimeHelper.GetCurrentDBTimestamp();
    progressBarImage.fillAmount = 1 - (secondsRemaining / duration);

    if (secondsRemaining > 0)
    {
      // Fractional seconds are truncated before formatting.
      timeLeftText.text = TimeStringConverter.SecToString((int)secondsRemaining, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
      SetCostText();
    }
    else
    {
      // Polling stops before the request is sent, so later frames do not send it again while the
      // reply is pending.
      stopUpdate = true;
      ServerManager.Instance.SendMSG_completeSideQuest(currentUserSideQuest.ID, (resp) =>
      {
        if (resp != null)
        {
          if (resp.success)
          {
            Debug.Log("Success completequest!");
            if (progressCb != null) {
              progressCb(true, true);
            }

            if (resp.sideQuests != null)
              Singleton<AnalyticsManager>.Instance.DoSideQuestEnd(resp.sideQuests.FirstOrDefault(x => x.ID == currentUserSideQuest.ID));
          }
          else
          {
            // A failed response only logs, and a null response does nothing; polling stays stopped
            // either way.
            Debug.Log("ERROR completequest!");
          }
        }
      });
    }
  }

  void Update()
  {
    if (!stopUpdate)
    {
      UpdateTimeRemaining();
    }
  }

  /// <summary>
  /// Does nothing without a callback, or when the user lacks gold for the cost cast down to int.
  /// Otherwise the skip runs at once, or after the controller's confirmation with the cost rounded
  /// up, depending on whether the user has key 192.
  /// </summary>
  public void SpeedUpClicked()
  {
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    if (speedUpButtonCb != null)
    {
      if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, (int)cost))
      {
        return;
      }

      SideQuestDB.SideQuest q = SideQuestDB.GetSideQuestById(currentUserSideQuest.sideQuestID);
      if (!BlitzHelper.currentUser.HasKey(192))
      {
        SkipConfirmed();
      }
      else
      {
        m_Controller.SkipConfirmation(SkipConfirmed, Mathf.CeilToInt(cost));
      }
    }
  }

  /// <summary>
  /// Used as the confirmation callback; it forwards the quest's ID, not the slot number.
  /// </summary>
  public void SkipConfirmed()
  {
    speedUpButtonCb(currentUserSideQuest.ID);
  }

  public void FailedClicked()
  {
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    if (failButtonCb != null)
    {
      failButtonCb(currentUserSideQuest);
    }
  }

  public void PickQuestClicked()
  {
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    if (pickQuestButtonCb != null)
    {
      pickQuestButtonCb(slotNumber);
    }
  }

  public void OpenChestClicked()
  {
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    if (openChestButtonCb != null)
    {
      // Sends the difficulty recorded for this slot along with the quest.
      openChestButtonCb(currentUserSideQuest, menu_SideQuests.slotDifficulty[slotNumber]);
    }
  }

  /// <summary>
  /// Looks up the quest definition and hands it to the static menu handler; no sound plays and no
  /// callback is used.
  /// </summary>
  public void RewardChestClicked()
  {
    SideQuestDB.SideQuest sideQuest = SideQuestDB.GetSideQuestById(currentUserSideQuest.sideQuestID);
    menu_SideQuests.RewardChestClicked(sideQuest);
  }

  /// <summary>
  /// The tutorial cost wins when set; otherwise the hurry cost comes from secondsRemaining with a
  /// floor of 1, e.g. 0.4 becomes 1 and 3.2 stays 3.2 and shows as 4. The text turns the
  /// out-of-resources colour when the unrounded cost exceeds CurrencyManager.getCurrency(1).
  /// </summary>
  public void SetCostText()
  {
    if (tutorialFixedcost >= 0)
    {
      cost = tutorialFixedcost;
    }
    else
    {
      cost = SideQuestManager.sideQuestHurryCost(secondsRemaining);
      if (cost <= 1f)
      {
        cost = 1f;
      }
    }
    int roundedCost = Mathf.CeilToInt(cost);
    speedUpCostText.text = roundedCost.ToString();
    if (cost > CurrencyManager.getCurrency(1))
    {
      Image buttonImage = speedUpButton.GetComponent<Image>();
      speedUpCostText.color = ColorConstants.outOfResources;
    }
    else
    {
      Image buttonImage = speedUpButton.GetComponent<Image>();
      speedUpCostText.color = Color.white;
    }
  }

  /// <summary>
  /// Hard and Medium have their own chest sprites; any other value, including Easy, gets the
  /// default chest.
  /// </summary>
  public void SetDifficultyChest()
  {
    Debug.Log("SideQuestFrame " + menu_SideQuests.slotDifficulty[slotNumber]);
    switch (menu_SideQuests.slotDifficulty[slotNumber])
    {
      case "Hard":
        chestImage.SetSprite("Chest_Corbie_Hard");
        break;
      case "Medium":
        chestImage.SetSprite("Chest_Corbie_Medium");
        break;
      default:
        chestImage.SetSprite("Chest_Corbie");
        break;
    }

  }
}
