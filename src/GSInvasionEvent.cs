/*
 * Defines the static invasion event record and a runtime InvasionEvent that adds a schedule and
 * the player's progress. FromStatic copies a loaded record into the runtime type through a JSON
 * round trip and attaches the schedule. The current phase, remaining time and battle search flags
 * are then resolved against that schedule's start. Progress comes in through SetProgress and is
 * read by IsCurrentPhaseComplete. Per-device state, such as the daily seen marker and searched
 * battles, lives in player prefs under keys built from the event id or the schedule start.
 */
using System;
using UnityEngine;

using Newtonsoft.Json;

[Serializable]
public class GSInvasionEvent : GSEvent<GSInvasionEvent> 
{
    public string name;
    public int max_difficulty;
    public int storyId;
    public string waveStartTitle;
    public string waveStartImage;
    public string phaseActionButtonLoc;
    public string phaseTimerLoc;
    public string phaseCompleteTimerLoc;
    public string closeNoteID;
    public string firstBattleNoteID;
    public string toHardNoteID;
    public string toEasyNoteID;
    public string splitDifficultyNoteID;
    public string noteIcon;
    public string noteBackground;

    //zone search messages
    public string zoneMarkerImage;
    public string missionSearchImage;
    public string missionNotFoundImage;
    public string missionNotBeatenImage;
    public string invasionTargetLoc;
}

/// <summary>
/// Runtime event that carries a schedule so ISchedulable consumers can query its state, badge
/// visibility and texts.
/// </summary>
public class InvasionEvent : GSInvasionEvent, ISchedulable
{
    public GSSchedule schedule{ get; set; }

    private InvasionEventProgress m_Progress;

    /// <summary>
    /// This is resolved through GSSchedule on every read and is not cached here.
    /// </summary>
    public static InvasionEvent currentEvent
    {
        get
        {
            return GSSchedule.GetPhase<InvasionEvent>(ScheduleState.MainPhase);
        }
    }

    public InvasionEventProgress progress
    {
        get{ return m_Progress; }
    }

    /// <summary>
    /// An empty last_completed_phase_id is filled with the id of the phase running now, which ties
    /// the progress to that phase. A non-empty one instead marks the phase as previously completed.
    /// If no phase is running, the error is logged and the earlier progress stays in place.
    /// </summary>
    public void SetProgress(InvasionEventProgress progress)
    {
        if (Core.Str.IsEmpty(progress.last_completed_phase_id))
        {
            var currentPhase = GSInvasionEventPhase.GetCurrentPhase(this);
            if (currentPhase == null)
            {
                Debug.LogError("InvasionEvent.SetProgress() Got event progress but no phase is running on the client?");
                return;
            }
            progress.last_completed_phase_id = currentPhase.id;
        } else
        {
            progress.phase_previously_completed = true;
        }

        m_Progress = progress;
    }

    /// <summary>
    /// Returns true only when progress exists, it names the given phase, and either completion flag
    /// is set. Progress recorded for an earlier phase gives false.
    /// </summary>
    public bool IsCurrentPhaseComplete(GSInvasionEventPhase currentPhase)
    {
        return(m_Progress != null 
        && Core.Str.Equals(m_Progress.last_completed_phase_id, currentPhase.id)
        && m_Progress.IsPhaseComplete());
    }


    /// <summary>
    /// Serializing the static row and deserializing it as the subclass copies every serialized
    /// field into a new InvasionEvent without a hand-written copy. The schedule is set afterwards
    /// because the static row has no such member.
    /// </summary>
    public static InvasionEvent FromStatic(string id, GSSchedule schedule)
    {
        var gsSchema = GSInvasionEvent.ByID(id);
        var serialized = Newtonsoft.Json.JsonConvert.SerializeObject(gsSchema);
        var result = Newtonsoft.Json.JsonConvert.DeserializeObject<InvasionEvent>(serialized);
        result.schedule = schedule;
        return result;
    }

    public bool SeenToday
    {
        get
        {
            // Holds the timestamp written by MarkSeen. It is 0 when the event was never marked,
            // which makes the difference the whole current timestamp.
            int day = BlitzPlayerPrefs.GetInt("InvasionEventSeen" + this.id, 0);
            // Example: marked at 1000000 and read at 1050000 gives 50000, which is below 86400, so
            // the result is true.
            return DBTimeHelper.GetCurrentDBTimestamp() - day < 86400L;
        }
    }

	public void MarkSeen()
	{
        BlitzPlayerPrefs.SetInt("InvasionEventSeen" + this.id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

    public void BadgeClicked()
    {
        // Only the main phase opens the invasion menu; clicks during the pre-phase and post-phase
        // do nothing.
        switch(schedule.state)
        {
            case ScheduleState.PrePhase:
            break;
            case ScheduleState.MainPhase:
                VillageManager.Instance.OpenMenu<menu_EventInvasion>(VillageManager.MenuType.Menu_EventInvasion, (aMenu) => 
                {
                    aMenu.Setup(this); 
                });
            break;
            case ScheduleState.PostPhase:
            break;
        }
    }

    public bool BadgeVisible()
    {
        return schedule.showsHudBadge == 1;
    }

    public void UpdateNotifications()
    {
    }

    public void CreatePhaseMessage()
    {

    }

    /// <summary>
    /// Runs after a battle, and only if that battle is beaten and known. For each invasion in its
    /// main phase, it flags the battle as searched when it lies in the same zone as the current
    /// phase's target battle.
    /// </summary>
    public static void BattleComplete()
    {
        if (!DB.BattleDB.BattleIsBeaten(BattleInitData.GetBattleID()))
            return;
        
        var battle = DB.BattleDB.GetBattleByID(BattleInitData.GetBattleID());

        if (battle == null)
            return;
            
        var events =  GSSchedule.GetSchedulablesForCurrentDate<InvasionEvent>();
        foreach(var evt in events)
        {
            if (evt.schedule.state == ScheduleState.MainPhase)
            {
                var phase = GSInvasionEventPhase.GetCurrentPhase(evt);

                if (phase != null)
                {
                    var battleData = DB.BattleDB.GetBattleByName(phase.battle_name);

                    if (battleData != null && battleData.zoneID == battle.zoneID)
                    {
                        // The key is built from the schedule start, the phase id and the battle
                        // name, the same parts HasBattleBeenSearched reads. A new schedule start
                        // or phase therefore starts with no flags.
                        PlayerPrefs.SetInt(Core.Str.Build(evt.schedule.start.ToString(), phase.id, battle.name), 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the flag written by BattleComplete; the default of 0 means the battle was never
    /// searched.
    /// </summary>
    public static bool HasBattleBeenSearched(InvasionEvent invasion, GSInvasionEventPhase phase, string battleName)
    {
        return(PlayerPrefs.GetInt(Core.Str.Build(invasion.schedule.start.ToString(), phase.id, battleName), 0) > 0);
    }

    #region compiler fodder

    /// <summary>
    /// These explicit interface members forward to the inherited properties of the same names.
    /// </summary>
    string ISchedulable.Title{ get{ return Title; } }
    string ISchedulable.Desc{ get{ return Desc; } }
    string ISchedulable.ActionButtonImage{ get{ return ActionButtonImage; } }
    string ISchedulable.InfoTooltipID{ get{ return InfoTooltipID; } }
    string ISchedulable.RulesTitleText{ get{ return RulesTitleText; } }
    string ISchedulable.RulesTooltipHeaderText{ get{ return RulesTooltipHeaderText; } }
    string ISchedulable.RulesTooltipInfoText{ get{ return RulesTooltipInfoText; } }

    #endregion    
}

//invionprogress
public class InvasionEventProgress
{
    public string event_id;
    public string last_completed_phase_id;
    public string[] notes;
    public int difficulty;
    public bool same_zone;
    public bool same_battle;
    public bool to_easy;
    public bool to_hard;
    public bool phase_completed;
    public bool phase_previously_completed;

    /// <summary>
    /// True if either the server's completion flag or the flag SetProgress sets for an
    /// already-named completed phase is on.
    /// </summary>
    public bool IsPhaseComplete()
    {
        return phase_completed || phase_previously_completed;
    }
}
