using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One phase of a raid event; the goal's requiredCount is the shared progress at which this phase
/// becomes the current one.
/// </summary>
[Serializable]
public class GSRaidEventPhase : GSStaticData<GSRaidEventPhase>
{
    /// <summary>
    /// Unlike the boost tiers, these lists are not sorted; they keep the order of the static data.
    /// </summary>
    static Dictionary<string, List<GSRaidEventPhase>> s_ByEventID;

    [JsonProperty("eventID")] private string m_EventID = string.Empty;
    [JsonProperty("phase")] [JsonConverter(typeof(EnumJsonConverter<EventPhase>))] private EventPhase m_EventPhase;
    [JsonProperty("progressionGoalID")] private string m_ProgressionGoalID = string.Empty;
    [JsonProperty("battleID")] private int m_BattleID;
    [JsonProperty("overrideBackgroundImage")] private string m_OverrideBackgroundImage = string.Empty;
    [JsonIgnore]private GSProgressionEventGoal m_ProgressionEventGoal = null;

    public static IEnumerable<GSRaidEventPhase> ByEventID(string eventID)
    {
        InitByEventID();

        List<GSRaidEventPhase> byEvent = null;
        if (s_ByEventID.TryGetValue(eventID, out byEvent))
        {
            for (int i = 0; i < byEvent.Count; i++)
            {
                yield return byEvent[i];
            }
        }
    }

    /// <summary>
    /// Given a total event progress, return the RaidEventPhase that the event will be in.
    /// </summary>
    public static GSRaidEventPhase GetPhaseFromProgress(string eventID, int progress)
    {
        // Picks the phase whose goal is the highest one at or below progress. Example: goals at
        // 0, 100 and 500 with progress 99 give the phase at 0, and progress 100 gives the phase
        // at 100.
        GSProgressionEventGoal closest = null;
        GSRaidEventPhase targetPhase = null;
        foreach(GSRaidEventPhase phase in GSRaidEventPhase.ByEventID(eventID))
        {
            // When no goal lies at or below progress, the first listed phase is returned; it is null
            // only when the event has no phases.
            if (targetPhase == null)
                targetPhase = phase;            

            GSProgressionEventGoal goal = phase.ProgressionEventGoal;
            if (goal == null)
            {
                Debug.LogWarningFormat("Could not find ProgressionEventGoal for RaidEventPhase with ID {0}, goal ID: {1}", phase.id, phase.ProgressionGoalID);
                continue;
            }

            if(goal.requiredCount <= progress)
            {
                if(closest == null || goal.requiredCount > closest.requiredCount)
                {
                    closest = goal;
                    targetPhase = phase;
                }
            }
        }

        return targetPhase;
    }

    /// <summary>
    /// True once progress is at or past every goal; phases with a missing goal are ignored, and an
    /// event with no phases counts as final.
    /// </summary>
    public static bool IsFinalPhaseFromProgress(string eventID, int progress)
    {
        foreach (GSRaidEventPhase phase in GSRaidEventPhase.ByEventID(eventID))
        {
            GSProgressionEventGoal goal = phase.ProgressionEventGoal;
            if (goal == null)
                continue;

            if(progress < goal.requiredCount)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Picks the lowest goal strictly above progress. If progress is at or past the highest goal, returns
    /// a copy of the highest phase instead.
    /// </summary>
    public static GSRaidEventPhase GetNextPhaseFromProgress(string eventID, int progress)
    {
        GSProgressionEventGoal closestLowGoal = null;
        GSRaidEventPhase nextPhase = null;

        GSProgressionEventGoal closestHighGoal = null;
        GSRaidEventPhase highestPhase = null;

        foreach (GSRaidEventPhase phase in GSRaidEventPhase.ByEventID(eventID))
        {
            if (nextPhase == null)
                nextPhase = phase;

            if (highestPhase == null)
                highestPhase = phase;

            GSProgressionEventGoal goal = phase.ProgressionEventGoal;
            if (goal == null)
            {
                Debug.LogWarningFormat("Could not find ProgressionEventGoal for RaidEventPhase with ID {0}, goal ID: {1}", phase.id, phase.ProgressionGoalID);
                continue;
            }
            
            // Progress that equals a goal does not count as being below it, so that phase is not
            // chosen as next.
            if(progress < goal.requiredCount)
            {
                if(closestLowGoal == null || goal.requiredCount < closestLowGoal.requiredCount)
                {
                    closestLowGoal = goal;
                    nextPhase = phase;
                }
            }

            if(closestHighGoal == null || goal.requiredCount > closestHighGoal.requiredCount)
            {
                closestHighGoal = goal;
                highestPhase = phase;
            }
        }

        // When progress reaches the highest goal, no goal lies above progress, so the final phase
        // is returned.
        if(closestHighGoal != null && progress >= closestHighGoal.requiredCount)
        {
            return GetFinalPhase(highestPhase);
        }

        return nextPhase;
    }

    static void InitByEventID()
    {
        if (s_ByEventID != null)
            return;

        s_ByEventID = new Dictionary<string, List<GSRaidEventPhase>>();
        foreach(GSRaidEventPhase phaseData in data.Values)
        {
            List<GSRaidEventPhase> byEvent = null;
            if(!s_ByEventID.TryGetValue(phaseData.EventID, out byEvent))
            {
                byEvent = new List<GSRaidEventPhase>();
                s_ByEventID.Add(phaseData.EventID, byEvent);
            }
            byEvent.Add(phaseData);
        }
    }

    /// <summary>
    /// Utility function to take a phase and return a duplicate one with a higher progress requirement.
    /// Sometimes raid events go higher than the goal count, this is used to display the proper phase data
    /// </summary>
    static GSRaidEventPhase GetFinalPhase(GSRaidEventPhase duplicate)
    {
        // Expects cached event data for this event; the goal copy below reads TopGuildPoints from
        // it.
        RaidEventData cachedData = Singleton<RaidEventManager>.Instance.GetCachedEventData(duplicate.EventID);

        GSProgressionEventGoal weakGoal = new GSProgressionEventGoal()
        {
            progressionEventID = duplicate.ProgressionEventGoal.progressionEventID,
            goalType = duplicate.ProgressionEventGoal.goalType,
            property = duplicate.ProgressionEventGoal.property,
            goalIndex = duplicate.ProgressionEventGoal.goalIndex,
            requirementDescription = duplicate.ProgressionEventGoal.requirementDescription,
            rewardDescription = duplicate.ProgressionEventGoal.rewardDescription,
            rewardIcon = duplicate.ProgressionEventGoal.rewardIcon,
            rewardTooltipID = duplicate.ProgressionEventGoal.rewardTooltipID,
            rewardItemID = duplicate.ProgressionEventGoal.rewardItemID,
            requiredCount = cachedData.TopGuildPoints,
        };

        GSRaidEventPhase duplicateWeak = new GSRaidEventPhase()
        {
            m_EventID = duplicate.m_EventID,
            m_EventPhase = duplicate.m_EventPhase,
            m_ProgressionGoalID = duplicate.m_ProgressionGoalID,
            m_BattleID = duplicate.m_BattleID,
            m_OverrideBackgroundImage = duplicate.m_OverrideBackgroundImage,
            m_ProgressionEventGoal = weakGoal,
        };

        return duplicateWeak;
    }

    public override void ClearStaticCache()
    {
        base.ClearStaticCache();
        s_ByEventID = null;
    }

    public string EventID { get { return m_EventID; } }
    public EventPhase Phase { get { return m_EventPhase; } }
    public string ProgressionGoalID { get { return m_ProgressionGoalID; } }
    public int BattleID { get { return m_BattleID; } }
    public string OverrideBackgroundImage { get { return m_OverrideBackgroundImage; } }
    public GSRaidEvent Event { get{ return GSStaticData<GSRaidEvent>.ByID(m_EventID); } }

    /// <summary>
    /// The goal is looked up on first read and cached. A failed lookup stays null and is retried on
    /// the next read.
    /// </summary>
    public GSProgressionEventGoal ProgressionEventGoal
    {
        get
        {
            if(m_ProgressionEventGoal == null)
            {
                m_ProgressionEventGoal = GSStaticData<GSProgressionEventGoal>.ByID(m_ProgressionGoalID);
            }
            return m_ProgressionEventGoal;
        }
    }

    #region structs
    [Serializable]
    public enum EventPhase
    {
        Invalid,
        Dormant,
        Awoken,
        Enraged,
    }
    #endregion
}
