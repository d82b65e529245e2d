/*
 * Runs the challenge event menu: a ladder of checkpoint battles split into floors, where the
 * player fights the first battle not yet completed and collects a reward for each beaten one.
 * OnSetUp loads guild honour and rank when a linked leaderboard event applies, then calls
 * FinishSetup. FinishSetup rebuilds the checkpoints for one floor, sizes the progress bar and,
 * when a beaten checkpoint is still uncollected, plays RewardSequence. Collecting goes through
 * CheckpointTapped and TooltipTapped to the server and a reward screen, whose close callback runs
 * FinishSetup again. FightPressed opens the hero picker, whose start callback is
 * ButtonStartBattle; both read currentChallengeBattle, which FinishSetup sets.
 */
using Core;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class menu_EventChallenge : EventMenu<ChallengeEvent>
{
    [SerializeField]
    private Text title;

    [SerializeField]
    private Text timer;

    [SerializeField]
    private Text aboveFight;

    [SerializeField]
    private Text progress;

    [SerializeField]
    private Text allBattlesComplete;

    [SerializeField]
    private Text floorsComplete;

    [SerializeField]
    private Text progressHeader;

    [SerializeField]
    private GameObject headerInfo;

    [SerializeField]
    private GameObject checkpointPrefab;

    [SerializeField]
    private GameObject window;

    [SerializeField]
    private GameObject darkBG;

    [SerializeField]
    private Transform checkpointParent;

    [SerializeField]
    private Transform checkpointParentShort;

    [SerializeField]
    private GameObject progressBar;

    [SerializeField]
    private RectTransform barFilled;

    [SerializeField]
    private GameObject shortProgressBar;

    [SerializeField]
    private RectTransform shortBarFilled;

    [SerializeField]
    private listItem_EventChallengeCheckpoint finalReward;

    [SerializeField]
    private SpriteSwapper finalRewardPortrait;

    [SerializeField]
    private Button fight;

    [SerializeField]
    private Text fightButtonText;

    [SerializeField]
    private EventChallengeTooltip tooltip;

    [SerializeField]
    private subMenu_HeroPicker heroPicker;

    [SerializeField]
    private TooltipButton infoButton;

    [SerializeField]
    private GameObject m_GuildInfo;

    [SerializeField]
    private Text m_Rank;

    [SerializeField]
    private Text m_Honour;


    private int lastSecsRemaining = int.MaxValue;
    /// <summary>
    /// Set by FinishSetup to the first battle, in list order, that the player has not completed; it
    /// is the battle that FightPressed and ButtonStartBattle start.
    /// </summary>
    private GSChallengeEventBattle currentChallengeBattle;
    /// <summary>
    /// First beaten but uncollected checkpoint on the floor being shown; while it is set, tapping
    /// any other checkpoint collects this one instead.
    /// </summary>
    private listItem_EventChallengeCheckpoint checkpointToCollect;

    protected override void OnSetUp()
    {
        heroPicker.gameObject.SetActive(false);
        // Placeholders that stay on screen until the server reply arrives, and remain if the reply
        // fails.
        m_Honour.text = "0";
        m_Rank.text = "-";
        // Because && binds tighter than ||, this holds in the main phase of an event that uses a
        // leaderboard, or in any post phase whether or not the event uses one.
        if ((m_Event.usesLeaderboard && m_Event.schedule.state == ScheduleState.MainPhase || m_Event.schedule.state == ScheduleState.PostPhase))
        {
            var leaderboardEvent = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
            if (leaderboardEvent != null)
            {
                // Loading guild points and guild rank for honour
                ServerManager.Instance.SendMSG_GetLeaderboardUserAndGuildPoints(leaderboardEvent.schedule.scheduleItemID, (resp_obj) =>
                {
                    if (resp_obj != null && resp_obj.success == true)
                    {
                        m_Honour.text = resp_obj.guild_points.ToString();
                        // A rank of zero or below is shown as a dash.
                        m_Rank.text = resp_obj.guild_rank > 0 ? resp_obj.guild_rank.ToString() : "-";
                    }
                });
            }
            else
            {
                m_GuildInfo.SetActive(false);
            }
        }
        else
        {
            m_GuildInfo.SetActive(false);
        }

        if (m_LeaderboardButton != null)
        {
            m_LeaderboardButton.gameObject.SetActive(m_Event.usesLeaderboard);
        }
        if (m_Event.usesLeaderboard == true)
        {
            CheckForLeaderboardRewards();
        }

        // Runs at once, without waiting for the leaderboard reply, which only updates the honour
        // and rank texts when it lands.
        FinishSetup();
    }

    /// <summary>
    /// Rebuilds the menu from the event and the user's progress. It runs again after each reward
    /// collection, which is why it first destroys the checkpoints it made the previous time.
    /// </summary>
    void FinishSetup()
    {
        LocUtil.LocalizeAndAssignText(title, Localize.TermModification.ToUpper, m_Event.title);
        LocUtil.LocalizeAndAssignText(aboveFight, m_Event.desc);

        if (infoButton != null)
        {
            if (Str.IsEmpty(m_Event.InfoTooltipID))
            {
                infoButton.gameObject.SetActive(false);
            }
            else
            {
                infoButton.gameObject.SetActive(true);
                infoButton.SetTooltip(m_Event.InfoTooltipID);
            }
        }

        var hideLbForFight = false;

        var leaderboardEvent = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
        // With a linked leaderboard that ranks guilds but hides personal scores, a player with no
        // guild sees a join-guild label outside the post phase, and FightPressed sends that player
        // to the guild hub instead of a battle.
        if (leaderboardEvent != null && leaderboardEvent.hideGuild == 0 && leaderboardEvent.hidePersonal == 1 && 
            BlitzHelper.currentUser.guild == null && m_Event.schedule.state != ScheduleState.PostPhase)
        {
            hideLbForFight = true;
        }

        fightButtonText.text = LocUtil.Localize(hideLbForFight ? "Data_GSProgressionEvent_JoinGuildButton" : "TXT_UI_Generic_FIGHT");

        // make checkpoint tooltip a child of this menu so that it closes itself when the menu is closed
        tooltip.gameObject.SetActive(false);
        tooltip.transform.SetParent(transform);

        // destroy previous checkpoints
        foreach (Transform i in checkpointParent)
        {
            Destroy(i.gameObject);
        }
        foreach (Transform i in checkpointParentShort)
        {
            Destroy(i.gameObject);
        }

        var battlesCompleted = 0;
        var floorBeingShown = 0;
        var lastFloor = 0;
        var battlesCompletedThisFloor = 0;
        var battlesThisFloor = 0;
        var shouldCollectCheckpoint = false;
        checkpointToCollect = null;

        // keep track of if we have any battles this player can collect rewards from
        ChallengeEventProgress eventProgress = BlitzHelper.currentUser.GetChallengeEventProgress(m_Event.id);

        // add all the checkpoints
        var allBattles = m_Event.GetBattles();
        if (allBattles != null)
        {
            // start with the final battle
            var indexBeingShown = allBattles.Count - 1;

            // Walks the battles in order and stops at the first uncompleted one. indexBeingShown
            // ends at the earliest beaten-but-uncollected battle or at that first uncompleted
            // battle, whichever comes first, and stays on the last battle when every battle is
            // completed and collected; battlesCompleted counts only the battles before the stop.
            for (var i = 0; i < allBattles.Count; i++)
            {
                var checkpointBattle = allBattles[i];
                if (eventProgress.IsCompleted(checkpointBattle.id))
                {
                    // this battle is completed - add it as beaten and don't count it as currentbattled
                    battlesCompleted++;

                    if (!eventProgress.IsCollected(checkpointBattle.id) && i < indexBeingShown)
                    {
                        indexBeingShown = i;
                    }
                }
                else
                {
                    // this player hasn't completed this checkpoint battle yet - this is their current battle
                    currentChallengeBattle = allBattles[i];

                    if (i < indexBeingShown)
                    {
                        indexBeingShown = i;
                    }

                    break;
                }
            }

            // Example: floors 1,1,1,2,2,2 where battles 0 and 1 are collected, 2 is beaten but
            // uncollected and 3 is not done give indexBeingShown 2, battlesCompleted 3,
            // floorBeingShown 1 and lastFloor 2, so the short bar is used.
            floorBeingShown = allBattles[indexBeingShown].floor;
            lastFloor = allBattles[allBattles.Count - 1].floor;

            // The full-length bar belongs to the last floor and the short bar to earlier floors;
            // only one pair is active, and the checkpoints go under the matching parent.
            progressBar.gameObject.SetActive(floorBeingShown == lastFloor);
            barFilled.gameObject.SetActive(floorBeingShown == lastFloor);

            shortProgressBar.gameObject.SetActive(floorBeingShown != lastFloor);
            shortBarFilled.gameObject.SetActive(floorBeingShown != lastFloor);
            var parentTransform = checkpointParent;
            if (floorBeingShown != lastFloor)
            {
                parentTransform = checkpointParentShort;
            }
            // Generate the checkpoints
            for (var i = 0; i < allBattles.Count; i++)
            {
                var checkpointBattle = allBattles[i];
                // Only battles on the shown floor get a checkpoint.
                if (checkpointBattle.floor != floorBeingShown)
                {
                    continue;
                }

                // In the example the first floor-1 battle has index 0, so
                // battlesCompletedThisFloor is 2 - 0 = 2 of the 3 battles on that floor.
                if (battlesThisFloor == 0)
                {
                    // First battle on this floor.
                    // The number of battles the player has completed on this floor is the index being shown minus this battle's index.
                    battlesCompletedThisFloor = indexBeingShown - i;
                }

                battlesThisFloor++;

                var gameObject = Instantiate(checkpointPrefab);
                // SetParent keeps the world transform by default, so scale and local depth are
                // then reset to sit flat in the layout.
                gameObject.transform.SetParent(parentTransform);
                gameObject.transform.localScale = Vector3.one;
                var localPos = gameObject.transform.localPosition;
                localPos.z = 0;
                gameObject.transform.localPosition = localPos;

                var checkpoint = gameObject.GetComponent<listItem_EventChallengeCheckpoint>();
                checkpoint.Setup(eventProgress, checkpointBattle, CheckpointTapped);
                // Once any checkpoint on the floor is beaten and uncollected, the flag stays true;
                // the null check keeps the first such checkpoint as the one to collect.
                shouldCollectCheckpoint |= checkpoint.beaten && !checkpoint.collected;
                if (shouldCollectCheckpoint && checkpointToCollect == null)
                {
                    checkpointToCollect = checkpoint;
                }
            }
        }

        // With no battle left to fight, the completion message replaces the description and the
        // fight button is greyed.
        if (currentChallengeBattle == null)
        {
            allBattlesComplete.text = m_Event.allBattlesCompleteMessage;
            allBattlesComplete.gameObject.SetActive(true);

            // grey out the button
            var uiDesaturater = fight.GetComponent<UIDesaturater>();
            if (uiDesaturater != null)
            {
                uiDesaturater.SetGreyscaled(true);
            }

            // above text default off
            aboveFight.gameObject.SetActive(false);
        }

        // Overall count across all floors; RewardSequence replaces it with a per-floor count while
        // it plays.
        progress.text = Str.Build(battlesCompleted.ToString(), "/", (allBattles.Count()).ToString());

        // make bar fill the bg
        var anchor = barFilled.anchorMax;
        // Fill fraction on the shown floor, 2/3 in the example; both bars take it because only one
        // of them is visible.
        anchor.x = (float)battlesCompletedThisFloor / battlesThisFloor;
        barFilled.anchorMax = anchor;
        shortBarFilled.anchorMax = anchor;

        // hide event progress if it is the first floor
        if (lastFloor > 1)
        {
            // Multi-floor events show the overall battle count in the header, while single-floor
            // events hide the floors row.
            progressHeader.text = LocUtil.Localize("TXT_UI_EventChallenge_EventProgress", battlesCompleted.ToString(), allBattles.Count().ToString());
        }
        else
        {
            floorsComplete.transform.parent.gameObject.SetActive(false);
        }

        // For the final checkpoint reward
        var challangeEventCheckpoint = finalReward;
        // When an earlier floor is shown, the last battle is set up in the final reward slot so
        // the end goal stays visible. On the last floor that battle already has its own
        // checkpoint, so the slot is hidden.
        if (challangeEventCheckpoint != null && lastFloor > 0 && floorBeingShown < lastFloor)
        {
            var lastCheckpointBattle = allBattles.Last();
            challangeEventCheckpoint.Setup(eventProgress, lastCheckpointBattle, CheckpointTapped);
        }
        else if (challangeEventCheckpoint != null)
        {
            challangeEventCheckpoint.gameObject.SetActive(false);
        }
        if (headerInfo != null)
        {
            headerInfo.SetActive(false);
        }

        // open tooltip if there are checkpoints to collect
        if (shouldCollectCheckpoint == true)
        {
            // Input stays blocked until RewardSequence reaches its last step.
            LoadingManager.Instance.EnableInputBlocker();
            StartCoroutine(RewardSequence(checkpointToCollect, battlesCompletedThisFloor, battlesThisFloor));
        }
    }

    /// <summary>
    /// Animates the floor bar from the completed count to one more, darkens the screen, fades in
    /// the checkpoint's check mark and opens its tooltip. It uses realtime waits, so a paused time
    /// scale does not stall it.
    /// </summary>
    IEnumerator RewardSequence(listItem_EventChallengeCheckpoint checkpoint, int battlesCompletedThisFloor, int battlesThisFloor)
    {
        // Display 'empty' progress bar
        progress.text = Str.Build(battlesCompletedThisFloor.ToString(), "/", battlesThisFloor.ToString());

        yield return new WaitForSecondsRealtime(0.5f);

        // Fill the top bar
        StartCoroutine(Core.Util.DoForDuration(0.6f, x =>
        {
            var anchor = barFilled.anchorMax;
            anchor.x = (float)(battlesCompletedThisFloor + x) / (float)battlesThisFloor;
            barFilled.anchorMax = anchor;
        }, () =>
        {
            // add one to battles completed after fill complete
            progress.text = Str.Build((battlesCompletedThisFloor + 1).ToString(), "/", battlesThisFloor.ToString());
        }));

        // Hook into button to confirm collect instead of skip
        var button = tooltip.behindCollectDark.GetComponent<Button>();
        // Clearing first stops listeners from earlier runs piling up on the shared backdrop
        // button.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            TooltipTapped(checkpoint);
        });

        // Darken screen
        tooltip.behindCollectDark.SetActive(true);
        StartCoroutine(Core.Util.Fade(tooltip.behindCollectDark.transform, 0.5f, 0.6f, 0f, null));

        // Show checkpoint
        // Hide check mark while transparent
        Core.Util.SetAlphaRecursively(checkpoint.collectReadyBackground.transform, 0f);

        yield return new WaitForSecondsRealtime(0.4f);

        // Fade in check mark
        StartCoroutine(Core.Util.Fade(checkpoint.collectReadyBackground.transform, 1f, 0.1f));

        yield return new WaitForSecondsRealtime(0.1f);

        // Confirm collect rewards
        CheckpointTapped(checkpoint);

        // Bounce
        StartCoroutine(Core.Util.DoForDuration(0.2f, x =>
        {
            // The scale follows the triangle 1 + 0.4 * (1 - |1 - 2x|): 1 at x = 0 and x = 1, 1.2
            // at x = 0.25, and a peak of 1.4 at x = 0.5.
            checkpoint.box.localScale = Vector3.one * (1f + 0.4f * (-Mathf.Abs(-2.0f * x + 1.0f) + 1.0f));
        }));
        // Input is released as soon as the bounce starts, not when it ends.
        LoadingManager.Instance.DisableInputBlocker();
    }


    public void DismissTooltip()
    {
        tooltip.Close();
    }

    /// <summary>
    /// Opens the tooltip for the tapped checkpoint. While a reward is pending, tapping a different
    /// checkpoint goes straight to collecting the pending one instead.
    /// </summary>
    void CheckpointTapped(listItem_EventChallengeCheckpoint checkpoint)
    {
        // if someone tapped on the one to collect, override this
        if (checkpointToCollect != null && checkpoint != checkpointToCollect)
        {
            TooltipTapped(checkpointToCollect);
        }
        else
        {
            tooltip.Setup(checkpoint, TooltipTapped);
        }
    }

    /// <summary>
    /// Closes the tooltip, and only for a beaten checkpoint that is not yet collected asks the
    /// server to collect it and shows the reward screen. When that screen closes, FinishSetup
    /// rebuilds the menu and starts RewardSequence again if another reward is waiting.
    /// </summary>
    void TooltipTapped(listItem_EventChallengeCheckpoint checkpoint)
    {
        DismissTooltip();

        if (checkpoint.beaten && !checkpoint.collected)
        {
            LoadingManager.Instance.EnableInputBlocker();
            ServerManager.Instance.SendMSG_eventCollectChallengeEventBattleRewards(checkpoint.challengeBattle.id, (response) =>
            {
                VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (rewardSequenceScreen) =>
                {
                    // The blocker set before the request is released once the reward screen has
                    // opened.
                    LoadingManager.Instance.DisableInputBlocker();
                    rewardSequenceScreen.Setup(response, RewardSequenceScreen.Skintype.Events, () =>
                    {
                        // reset cached checkpoint
                        checkpointToCollect = null;
                        // refresh screen
                        FinishSetup();

                        if (m_Event.IsComplete())
                        {
                            VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
                        }
                    });
                });
            });
        }
    }

    /// <summary>
    /// Does nothing outside the main phase or when the user is below the level requirement.
    /// </summary>
    public void FightPressed()
    {
        DismissTooltip();

        var isInMainPhase = m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase;
        if (!isInMainPhase || m_Event.schedule.UserMeetsLevelRequirements() == false)
        {
            return;
        }

        var leaderboardEvent = GetLinkedEvent<LeaderboardEvent>(GSSchedule.EventType.LeaderboardEvent);
        // Same guild-only leaderboard check as the join-guild label in FinishSetup, minus the
        // post-phase test, since only the main phase gets here. The guild hub opens in search mode
        // after a short load, and this menu closes.
        if (leaderboardEvent != null && leaderboardEvent.hideGuild == 0 && leaderboardEvent.hidePersonal == 1 &&
            BlitzHelper.currentUser.guild == null)
        {
            LoadingManager.Instance.ShowSmallLoad(0.8f, () =>
            {
                VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub,
                    (menu) =>
                    {
                        menu.Setup(menu_GuildHub.GuildHubType.Search);
                    }
                );
            });
            CloseMenu();
            return;
        }

        if (currentChallengeBattle == null)
            return;

        // The window and backdrop hide while the picker is open; the picker's second callback
        // shows them again.
        window.SetActive(false);
        darkBG.SetActive(false);
        heroPicker.gameObject.SetActive(true);
        heroPicker.SetUpChallengeEventBattle(currentChallengeBattle, ButtonStartBattle, () =>
        {
            window.SetActive(true);
            darkBG.SetActive(true);
        }, m_Event.useOnlyProperty);
    }

    public void ButtonStartBattle()
    {
        // The phase is checked again because it can change while heroes are being picked.
        var isInMainPhase = m_Event != null && m_Event.schedule.state == ScheduleState.MainPhase;
        if (!isInMainPhase)
            return;

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);

        var selectedHeroes = heroPicker.GetSelectedUnits();

        const int editTeamUnits = -1;
        // Picker entries equal to -1 are dropped, and the rest are used as keys into the user's
        // units.
        var cGameItems = selectedHeroes.Where(id => id != editTeamUnits)
            .Select(id => BlitzHelper.currentUser.units[id])
            .ToList();

        var battle = DB.BattleDB.GetAllBattles()[currentChallengeBattle.battleID];

        BattleStart.StartBattle(currentChallengeBattle.battleID, cGameItems, GameMode.ChallengeEvent, currentChallengeBattle.challengeEventID);

        // The area name falls back to empty when the battle's zone is not in the zone table.
        BattleInitData.areaName = DB.BattleDB.GetAllBattleZones().ContainsKey(battle.zoneID) ? DB.BattleDB.GetAllBattleZones()[battle.zoneID].localizedName : string.Empty;

        BattleInitData.levelName = battle.localizedDisplayName;
        BattleInitData.difficulty = battle.difficulty;

        // A bonus ally joins the heroes only when an ID is set and creating the character returns
        // one.
        if (!Str.IsEmpty(currentChallengeBattle.bonusAllyID))
        {
            var bonusAlly = GSBattleEnemy.CreateCharacter(currentChallengeBattle.bonusAllyID);
            if (bonusAlly != null)
            {
                BattleInitData.heroes.Add(bonusAlly);
            }
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, false, false, true,
                ReadoutEvent.ReadoutCategory.defaulted);
        }
    }

    public void OnLeaderboardClicked()
    {
        if (m_Event != null)
        {
            if (m_Event.schedule.state == ScheduleState.PrePhase)
            {
                // In the pre phase a tooltip opens in place of the leaderboard.
                Tooltip.Get().OpenTooltip("TournamentEventPrePhaseFight");
            }
            else
            {
                VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard,
                    (menu) =>
                    {
                        // Players in a guild open on the guild board, and others on the personal
                        // one.
                        menu.Setup(m_Event, (BlitzHelper.currentUser.guild != null) ? "guild" : "personal", 0);
                    }
                );
            }
        }
    }

    public override void OnEnterVillage()
    {
        if (IntroTutorialManager.isTutorial)
            return;

        // Queues one menu for each current challenge not seen today, never during the intro
        // tutorial. Each lambda captures its own foreach variable, so each queued menu sets up its
        // own challenge.
        if (ChallengeEvent.currentEvents != null && ChallengeEvent.currentEvents.Count() > 0)
        {
            foreach (var challenge in ChallengeEvent.currentEvents)
            {
                if (!challenge.SeenToday)
                    VillageManager.MenuQueue.Add<menu_EventChallenge>(VillageManager.MenuType.Menu_EventChallenge, (aMenu) => { aMenu.Setup(challenge); });
            }
        }
    }

    protected override void OnPhaseChanged(ScheduleState state)
    {
        // Keeps the leaderboard button matched to the event after a phase change, as OnSetUp does.
        if (m_LeaderboardButton != null)
        {
            m_LeaderboardButton.gameObject.SetActive(m_Event.usesLeaderboard);
        }
    }
}
