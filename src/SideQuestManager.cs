/*
 * Caches two side-quest lists from the server: the user's current side quests, and the quests
 * offered to pick from. Each list has its own in-flight flag, pending callback chain and expiry
 * time. Callers that ask while a fetch is running are queued, and all of them receive its result.
 * A cached list is served directly until it expires, and forced calls skip the cache. The class
 * also finds heroes busy on open quests and prices hurrying a quest from game properties.
 */
using UnityEngine;
using System.Collections.Generic;
using ServerObjects;
using System.Linq;
using System;

public class SideQuestManager : Singleton<SideQuestManager>
{
    public List<UserSideQuest> userSideQuests;
    public List<UserSideQuest> userSideQuestsToPickFrom;

    bool updating = false;
    private Action<List<UserSideQuest>> onComplete;
    private long cacheDuration = 60;
    private long cacheExpireTime;

    bool updatingToPickFrom = false;
    private Action<List<UserSideQuest>> onCompleteToPickFrom;
    private long cacheDurationToPickFrom = 60;
    private long cacheExpireTimeToPickFrom;
    public long refreshSecondsRemaining;

    public List<int> FindHeroesInSideQuests()
    {
        if (userSideQuests == null)
        {
            return new List<int>();
        }
        // Collects unit ids from quests that are not complete and whose endTS is still ahead of
        // the current DB time; null quests or null unit arrays add nothing. A hero in two such
        // quests appears twice.
        return userSideQuests.SelectMany(x => x != null && x.units != null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0 ? x.units : new int[] { }).ToList();
    }

    public List<UserSideQuest> GetCachedUserSideQuests()
    {
        return userSideQuests;
    }

    public void GetSideQuests(Action<List<UserSideQuest>> onComplete = null, bool forced = false)
    {
        // The callback joins the chain before the in-flight check, so a call made during a fetch
        // still gets that fetch's result; a null argument adds nothing.
        this.onComplete += onComplete;
        if (updating)
        {
            return;
        }
        // Refetches when nothing is cached, when the cached copy has passed cacheExpireTime, or
        // when forced.
        if (userSideQuests == null || DBTimeHelper.GetCurrentDBTimestamp() > cacheExpireTime || forced)
        {
            updating = true;
            ServerManager.Instance.SendMSG_getSideQuests(resp =>
            {
                // On a null response the old list and expiry are kept, and queued callbacks get
                // the previous list, which may be null.
                if (resp != null)
                {
                    AlertManager.CleanUpdateSideQuestNotifications(resp.sideQuests);
                    userSideQuests = resp.sideQuests;
                    cacheExpireTime = DBTimeHelper.GetCurrentDBTimestamp() + cacheDuration;
                }
                // The flag is cleared even after a failed fetch, so a later call can try again.
                updating = false;
                if (this.onComplete != null)
                {
                    this.onComplete.Invoke(userSideQuests);
                    // The chain is reset after one invocation, so each queued callback runs once
                    // per fetch.
                    this.onComplete = null;
                }
            });
        }
        else
        {
            if (this.onComplete != null)
            {
                this.onComplete.Invoke(userSideQuests);
                this.onComplete = null;
            }
        }
    }

    public void GetSideQuestsToPickFrom(Action<List<UserSideQuest>> onComplete = null, bool forced = false, bool refresh = false)
    {
        onCompleteToPickFrom += onComplete;
        if (updatingToPickFrom)
        {
            return;
        }
        // Here refresh has the same effect as forced: both bypass the cache.
        if (userSideQuestsToPickFrom == null || DBTimeHelper.GetCurrentDBTimestamp() > cacheExpireTimeToPickFrom || forced || refresh)
        {
            updatingToPickFrom = true;
            ServerManager.Instance.SendMSG_getSideQuestsToPickFrom(handleSideQuestToPickFrom);
        }
        else
        {
            if (onCompleteToPickFrom != null)
            {
                onCompleteToPickFrom.Invoke(userSideQuestsToPickFrom);
                onCompleteToPickFrom = null;
            }
        }
    }

    private void handleSideQuestToPickFrom(ServerObj_Response resp)
    {
        if (resp != null)
        {
            userSideQuestsToPickFrom = resp.sideQuests;
            cacheExpireTimeToPickFrom = DBTimeHelper.GetCurrentDBTimestamp() + cacheDurationToPickFrom;
            // Stores the server's last refresh value plus the configured interval; e.g. a last
            // refresh of 1000 with an interval of 3600 gives 4600.
            refreshSecondsRemaining = resp.sideQuestLastRefresh + GSProperties.ByIdAsInt("side quests refresh interval seconds");
        }
        updatingToPickFrom = false;
        if (onCompleteToPickFrom != null)
        {
            onCompleteToPickFrom.Invoke(userSideQuestsToPickFrom);
            onCompleteToPickFrom = null;
        }
    }

    public void RefreshTimer(long time)
    {
        // Uses the same sum as the response handler, but with a last-refresh value supplied by the
        // caller.
        refreshSecondsRemaining = time + GSProperties.ByIdAsInt("side quests refresh interval seconds");
    }

    public static float sideQuestHurryCost(float secondsRemaining)
    {
        // Cost is scale × secondsRemaining^exponent, with both read from game properties; e.g.
        // scale 2, exponent 0.5 and 100 seconds give 20.
        return GSProperties.ByIdAsFloat("side quest speed up scale") * Mathf.Pow(secondsRemaining, GSProperties.ByIdAsFloat("side quest speed up exponent"));
    }
}
