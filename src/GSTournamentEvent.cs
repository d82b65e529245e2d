/*
 * Tournament event rows, with per-rarity level caps, token rules and reward tables, plus a
 * TournamentEvent subclass that pairs a row with a schedule for use at runtime. PostRuntimeFill
 * turns the five max-level fields into two dictionaries keyed by rarity 1 to 5. The level, rank
 * and experience getters read those dictionaries and return 0 before the fill has run.
 * TournamentEvent copies the static row through a JSON round trip, picks the most relevant event
 * from the schedule phases, handles badge clicks and reward notifications, and resets skill
 * cooldowns for battles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class GSTournamentEvent : GSEvent<GSTournamentEvent>
{
    public string postPhaseDesc = null;
    public string postPhaseNotRankedDesc = null;
    public int tokensPerWin = 0;
    public int tokensPerKill = 0;
    public int tokensPerLoss = 0;
    public int maxCommonLevel = 0;
    public int maxRareLevel = 0;
    public int maxVeryRareLevel = 0;
    public int maxEpicLevel = 0;
    public int maxLegendaryLevel = 0;
    public float powerMultiplier = 0;
    public int stamina_item_id = 0;
    public int stamina_max = 0;
    public int minimum_fights = 0;
    public int inverseCooldownReduction = 0;
    public int mapID = 0;

    /// <summary>
    /// These are instance fields despite the s_ prefix. PostRuntimeFill sets them and
    /// OnClearStaticCache sets them back to null.
    /// </summary>
    public Dictionary<int, string> s_LevelIDs;
    public Dictionary<int, int> s_Levels;

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_LevelIDs = null;
        s_Levels = null;
    }

    public static List<TournamentEvent> GetSchedulablesForCurrentDate()
    {
        return GSSchedule.GetSchedulablesForCurrentDate<TournamentEvent>();
    }

    [JsonIgnore]
    public List<GSTournamentEventReward> personalRewards
    {
        get
        {
            // A tournament with no rewards of a type makes ByTournamentEventIDAndType return null,
            // so an empty list is returned then.
            var rewards = GSTournamentEventReward.ByTournamentEventIDAndType(id, TournamentType.personal);
            if (rewards == null) return new List<GSTournamentEventReward>();
            // The rewards are sorted by startRank, lowest first, into a new list on each call, so
            // callers can reorder it without changing the cached group.
            return rewards.OrderBy(x => x.startRank).ToList();
        }
    }

    [JsonIgnore]
    public List<GSTournamentEventReward> guildRewards
    {
        get
        {
            var rewards = GSTournamentEventReward.ByTournamentEventIDAndType(id, TournamentType.guild);
            if (rewards == null) return new List<GSTournamentEventReward>();
            // Guild rewards follow the same rule: an empty list when none exist, otherwise sorted
            // by startRank.
            return rewards.OrderBy(x => x.startRank).ToList();
        }
    }

    public int GetExpForRarity(int rarity)
    {
        if (ReferenceEquals(s_LevelIDs, null))
        {
            // Info: Most likely at Runtime so pre-fill is not enough
            return 0;
        }

        string levelID;
        if (!s_LevelIDs.TryGetValue(rarity, out levelID))
        {
            Debug.LogError("GSTournamentEvent.GetExpForRarity() No level ID for rarity " + rarity);
            return 0;
        }

        // The level ID is "level " followed by the cap; for example, a rare cap of 30 gives "level
        // 30". A matching experience row must exist.
        GSLevelExperience level = GSLevelExperience.ByID(levelID);
        if (ReferenceEquals(level, null))
        {
            Debug.LogError("GSTournamentEvent.GetExpForRarity() No level data for level ID " + levelID);
            return 0;
        }

        // The experience comes from that level row's total for the same rarity.
        return level.total(rarity);
    }

    public int GetLevelForRarity(int rarity)
    {
        if (ReferenceEquals(s_Levels, null))
        {
            // Info: Most likely at Runtime so pre-fill is not enough
            return 0;
        }

        int level = 0;
        // Only rarities 1 to 5 have entries; any other value logs and returns 0.
        if (!s_Levels.TryGetValue(rarity, out level))
        {
            Debug.LogError("GSTournamentEvent.GetExpForRarity() No level ID for rarity " + rarity);
            return 0;
        }

        return level;
    }

    public int GetRankForRarity(int rarity)
    {
        if (ReferenceEquals(s_Levels, null))
        {
            // Info: Most likely at Runtime so pre-fill is not enough
            return 0;
        }

        int level = 0;
        if (!s_Levels.TryGetValue(rarity, out level))
        {
            Debug.LogError("GSTournamentEvent.GetExpForRarity() No level ID for rarity " + rarity);
            return 0;
        }

        // The rank is one plus one for each full ten levels: a cap of 9 gives rank 1, 10 gives
        // rank 2, and 35 gives rank 4.
        return 1 + Mathf.FloorToInt(level/10f);
    }

    public override void PostRuntimeFill()
    {
        // Keys 1 to 5 run from common to legendary. A cap left at 0 still produces "level 0",
        // which must exist for GetExpForRarity to find data.
        s_LevelIDs = new Dictionary<int, string>()
        {
            { 1, "level " +maxCommonLevel },
            { 2, "level " +maxRareLevel },
            { 3, "level " +maxVeryRareLevel },
            { 4, "level " +maxEpicLevel },
            { 5, "level " +maxLegendaryLevel }
        };

        s_Levels = new Dictionary<int, int>()
        {
            { 1, maxCommonLevel },
            { 2, maxRareLevel },
            { 3, maxVeryRareLevel },
            { 4, maxEpicLevel },
            { 5, maxLegendaryLevel }
        };
    }
}

/// <summary>
/// A scheduled copy of a tournament row. FromStatic sets schedule, and the state-based members
/// below read it.
/// </summary>
public class TournamentEvent : GSTournamentEvent, ISchedulable {

    public GSSchedule schedule { get; set; }

    public static TournamentEvent FromStatic(string scheduleItemID, GSSchedule schedule)
    {
        GSTournamentEvent staticData = GSTournamentEvent.ByID(scheduleItemID);
        // The JSON round trip builds a separate TournamentEvent from the row's serialized public
        // fields. JsonIgnore properties are skipped, and the public rarity dictionaries are
        // carried over if they are filled.
        string serialized = JsonConvert.SerializeObject(staticData);
        TournamentEvent gsTournamentEvent = JsonConvert.DeserializeObject<TournamentEvent>(serialized);
        gsTournamentEvent.schedule = schedule;
        return gsTournamentEvent;
    }

    public static ServerObjects.TournamentEventData currentState = null;

    public static TournamentEvent pastEvent
    {
        get { return GSSchedule.GetPhase<TournamentEvent>(ScheduleState.PostPhase); }
    }

    public static TournamentEvent currentEvent
    {
        get { return GSSchedule.GetPhase<TournamentEvent>(ScheduleState.MainPhase); }
    }

    public static TournamentEvent futureEvent
    {
        get { return GSSchedule.GetPhase<TournamentEvent>(ScheduleState.PrePhase); }
    }

    private static TournamentEvent _relevantEvent;
    private static ScheduleState _relevantEventState;

    public static TournamentEvent releventEvent
    {
        get
        {
            // The cached choice is kept until its schedule state changes or another event is in its
            // main phase.
            if (_relevantEvent == null || _relevantEvent.schedule.state != _relevantEventState
                || (_relevantEventState != ScheduleState.MainPhase && currentEvent != null))
            {
                // All three phase lookups are read once, so the choice below works on one
                // consistent snapshot.
                TournamentEvent past = pastEvent;
                TournamentEvent current = currentEvent;
                TournamentEvent future = futureEvent;

                DateTime now = DBTimeHelper.GetCurrentDBDateTime();

                //Main phase is most important
                if (current != null)
                {
                    // An event in its main phase is returned right away, without comparing
                    // distances.
                    _relevantEvent = current;
                    return _relevantEvent;
                }

                // A missing past or future event keeps MaxValue, so the other one wins. With
                // neither, both stay at MaxValue and the null past event is chosen.
                TimeSpan pastDuration = TimeSpan.MaxValue;
                TimeSpan futureDuration = TimeSpan.MaxValue;

                if (past != null)
                {
                    // Past events are measured by the time since their schedule end, and future
                    // events by the time until their start.
                    pastDuration = now - past.schedule.end;
                }

                if (future != null)
                {
                    futureDuration = future.schedule.start - now;
                }

                // The nearer event wins, and a tie goes to the past one. For example, an event
                // that ended 2 hours ago beats one starting in 5 hours.
                if (pastDuration <= futureDuration)
                {
                    _relevantEvent = past;
                }
                else if (futureDuration < pastDuration)
                {
                    _relevantEvent = future;
                }

                // The state is recorded only for a non-null choice. A null choice makes the next
                // read recompute.
                if (_relevantEvent != null)
                    _relevantEventState = _relevantEvent.schedule.state;
            }
            
            return _relevantEvent;
        }
    }

    #region ISchedulable

    string ISchedulable.Title { get { return Title; } }
    string ISchedulable.Desc { get { return Desc; } }
    string ISchedulable.ActionButtonImage { get { return ActionButtonImage; } }
    string ISchedulable.InfoTooltipID { get { return InfoTooltipID; } }
    string ISchedulable.RulesTitleText { get { return RulesTitleText; } }
    string ISchedulable.RulesTooltipHeaderText { get { return RulesTooltipHeaderText; } }
    string ISchedulable.RulesTooltipInfoText { get { return RulesTooltipInfoText; } }

    /// <summary>
    /// Called when a badge is clicked
    /// </summary>
    public void BadgeClicked()
    {
        // Every phase opens the tournament menu. The main and post phases first clear the
        // tournament action-available alerts.
        switch (schedule.state)
        {
            case ScheduleState.PrePhase:
                menu_EventTournament.OpenMenu(this);
                break;

            case ScheduleState.MainPhase:
                AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.TournamentEvent, true);
                menu_EventTournament.OpenMenu(this);
                break;

            case ScheduleState.PostPhase:
                AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.TournamentEvent, true);
                menu_EventTournament.OpenMenu(this);
                break;
        }
    }

    public bool BadgeVisible()
    {
        return true;
    }

    public bool SeenToday
    {
        get
        {
            // The stored value is the timestamp written by MarkSeen. "Seen today" means a rolling
            // 24 hours since then, not a calendar day.
            int current = BlitzPlayerPrefs.GetInt("TournamentEventSeen" + id, 0);
            const int SECONDS_IN_DAY = 86400;
            return ((DBTimeHelper.GetCurrentDBTimestamp() - current) < SECONDS_IN_DAY);
        }
    }

    public void MarkSeen()
    {
        // The timestamp is cast to int to fit PlayerPrefs-style int storage.
        BlitzPlayerPrefs.SetInt("TournamentEventSeen" + id, (int) DBTimeHelper.GetCurrentDBTimestamp());
    }

    /// <summary>
    /// Called to update any notifications that should show on a badge if valid
    /// </summary>
    public void UpdateNotifications()
    {
        //Update current event data
        ServerManager.Instance.SendMSG_GetTournamentEventInfo(resp =>
        {
            // A failed or empty response leaves the notifications as they were.
            if (resp.success && resp.tournamentEvent != null)
            {
                // One popup counts for each reward kind, so the count is 0, 1 or 2, and nothing is
                // sent at 0.
                int availablePopups = 0;
                    
                if (resp.tournamentEvent.personalRewardAvailable)
                {
                    availablePopups++;
                }

                if (resp.tournamentEvent.guildRewardAvailable)
                {
                    availablePopups++;
                }

                if (availablePopups > 0)
                {
                    // The alert id is the hash of the event id string, so each event notifies
                    // under its own id. This local hides the id field only inside this block.
                    int id = Animator.StringToHash(this.id);
                    AlertManager.Notify(id, availablePopups, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.TournamentEvent);
                }
            }
        });
    }

    #endregion

    #region cd stuff for events

    /// <summary>
    /// Cooldowns are set for the player's characters and for every enemy group.
    /// </summary>
    public void ApplyCooldowns(Dictionary<int, BattleCharacter> chars, Dictionary<int, Dictionary<int, BattleCharacter>> enemies)
    {
        foreach (BattleCharacter c in chars.Values)
        {
            ApplyCooldown(c);
        }

        
        foreach (Dictionary<int, BattleCharacter> list in enemies.Values)
        {
            foreach (BattleCharacter c in list.Values)
            {
                ApplyCooldown(c);
            }
        }
    }

    private void ApplyCooldown(BattleCharacter c)
    {
        foreach (Skill s in c.character.skills)
        {
            // A value of 0 or 1 reduces nothing. A value of 3 cuts each skill's starting cooldown
            // by 2, so a cooldown of 4 starts at 2 and a cooldown of 1 starts at 0.
            // currentCooldown is overwritten from the base cooldown, not lowered from its current
            // value.
            int cooldownReductionAmount = Mathf.Max(inverseCooldownReduction - 1, 0);
            s.currentCooldown = Mathf.Max(s.cooldown - cooldownReductionAmount, 0);
        }
    }
    #endregion

    public void CreatePhaseMessage()
    {
    }
}
