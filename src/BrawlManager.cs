/*
 * Caches the player's current brawl and PvP opponent, fetches each from the server on demand, and
 * batches callers that ask while a request is in flight. GetBrawl refreshes the brawl when none is
 * held, its end time has passed or a refresh is forced, and then chains an opponent update.
 * Opponent replies all land in OnGetOpponent. Pending callbacks sit in multicast delegates that
 * are invoked once and cleared, and the updating flags allow one outstanding request of each kind.
 */
using System;

using UnityEngine;

public class BrawlManager : Singleton<BrawlManager>
{
    long brawlCacheDuration = 60;       // in seconds
    /// <summary>
    /// Set to the brawl's end timestamp on each fetch; GetBrawlCache returns null once the DB clock
    /// passes it.
    /// </summary>
    long brawlCacheExpireTime;

    Brawl brawl;
    bool hasEndedBrawl; // flag to determine if brawl response came with endedBrawl data
    bool hasEndedSeason;
    Brawl endedBrawl;
    bool updatingBrawl;
    Action<Brawl> onComplete;

    ServerObjects.ServerObj_Response opponentData;
    Action<ServerObjects.ServerObj_Response> onOpponentComplete;
    bool updatingOpponent;

    public Brawl GetBrawlCache()
    {
        if (DBTimeHelper.GetCurrentDBTimestamp() > brawlCacheExpireTime)
        {
            return null;
        }

        return brawl;
    }

    public Brawl GetEndedBrawlCache()
    {
        return endedBrawl;
    }

    public void GetBrawl(Action<Brawl> onComplete = null, Action<ServerObjects.ServerObj_Response> onUpdateOpponent = null, bool forced = false)
    {
        // Every caller's callback is appended, so callers arriving during a fetch are all served
        // by the single response.
        this.onComplete += onComplete;

        if (updatingBrawl)
        {
            if (onUpdateOpponent != null)
            {
                // The opponent update waits for the in-flight fetch to complete and is skipped
                // when that fetch yields no brawl.
                this.onComplete += (b) => { if (b != null) UpdateOpponentInternal(onUpdateOpponent, forced); };
            }
            return;
        }

        if (brawl == null || DBTimeHelper.GetCurrentDBTimestamp() > brawlCacheExpireTime || forced)
        {
            updatingBrawl = true;
            ServerManager.Instance.SendMSG_pvpGetBrawl((resp) => {
                updatingBrawl = false;

                if (resp == null)
                {
                    this.onComplete?.Invoke(null);
                    this.onComplete = null;
                    Debug.LogError("SendMSG_pvpGetBrawl respsonse was null");
                }
                else if(resp.brawl == null)
                {
                    this.onComplete?.Invoke(null);
                    this.onComplete = null;
                }
                else
				{
					// Linking the response lets the brawl's season and week properties resolve;
					// Setup below then gives the season access to the brawl for its timestamp
					// math.
					resp.brawl.parentResponse = resp;

                    hasEndedBrawl = resp.hasEndedBrawl;

                    if (resp.brawl != null)
                    {
                        brawl = resp.brawl;

						if (brawl.season != null)
						{
                            brawl.season.Setup(brawl);
                            hasEndedSeason = brawl.season.HasUncollectedRewards;
                        }

                    }
                    // Example: a brawl ending at 1000 stays cached until the DB clock reads 1001,
                    // however early it was fetched.
                    brawlCacheExpireTime = brawl.end;
                    // A forced brawl refresh also forces a new opponent fetch; the brawl callbacks
                    // run right after, without waiting for the opponent reply.
                    UpdateOpponentInternal(onUpdateOpponent, forced);
                    this.onComplete?.Invoke(brawl);
                    this.onComplete = null;
                }
            });
        }
        else
        {
            // Brawl is up to date and no force flag was specified

            UpdateOpponentInternal(onUpdateOpponent, forced);
            this.onComplete?.Invoke(brawl);
            this.onComplete = null;
        }
    }

    public bool AreBrawlRewardsReady()
    {
        return hasEndedBrawl;
    }

    public bool AreSeasonRewardsReady()
    {
        return hasEndedSeason;
    }

    public void OnSeasonRewardsCollected()
    {
        hasEndedSeason = false;
    }

    public void GetEndedBrawl(Action<ServerObjects.ServerObj_Response> onComplete)
    {
        ServerManager.Instance.SendMSG_getEndedBrawl((resp) =>
        {
            // Cleared as soon as any reply arrives, even a null one, so AreBrawlRewardsReady turns
            // false whether or not data was delivered.
            hasEndedBrawl = false;

            if (resp == null)
            {
                Debug.LogError("SendMSG_pvpGetEndedBrawl respsonse was null");
            }
            else if (onComplete != null)
            {

                // The callback runs only when the reply has ended-brawl or season data; otherwise
                // the caller is never called back.
                if (resp.endedBrawl != null || resp.season != null)
                {
                    endedBrawl = resp.endedBrawl;
                    onComplete(resp);
                }
            }
        });
    }

    public void UpdateOpponent(Action<ServerObjects.ServerObj_Response> callback = null)
    {
        if (GetBrawlCache() == null)
        {
            GetBrawl(null, callback);
        }
        else
        {
            UpdateOpponentInternal(callback);
        }
    }

    void UpdateOpponentInternal(Action<ServerObjects.ServerObj_Response> callback = null, bool forced = false)
    {
        // A cached opponent answers at once unless forced; a null server reply counts as no cache,
        // so the next call refetches.
        if (!forced && opponentData != null)
        {
            if (callback != null)
            {
                callback(opponentData);
            }

            return;
        }

        if (callback != null)
        {
            onOpponentComplete += callback;
        }

        // Only one opponent request runs at a time; later callers join onOpponentComplete and are
        // served by its reply.
        if (!updatingOpponent)
        {
            updatingOpponent = true;

            ServerManager.Instance.SendMSG_pvpGetOpponents(OnGetOpponent);
        }
    }

    public void NewOpponent(Action<ServerObjects.ServerObj_Response> callback = null)
    {
        if (GetBrawlCache() == null)
        {
            GetBrawl(null, callback);
        }
        else
        {
            NewOpponentInternal(callback);
        }
    }

    void NewOpponentInternal(Action<ServerObjects.ServerObj_Response> callback = null)
    {
        if (opponentData == null)
        {
            Debug.LogWarning("BrawlManager.NewOpponent() We don't have an opponent yet, you should wait for UpdateOpponent to finish before calling this");

            UpdateOpponent(callback);
            return;
        }

        var refreshCost = CalculateNewOpponentCost(opponentData.refreshCount);

        // When the player lacks the coins the method returns without invoking the callback.
        if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, refreshCost, true))
        {
            return;
        }

        if (callback != null)
        {
            onOpponentComplete += callback;
        }

        if (!updatingOpponent)
        {
            updatingOpponent = true;

            ServerManager.Instance.SendMSG_pvpRefreshOpponents(OnGetOpponent);
        }
        else
        {
            Debug.LogWarning("BrawlManager.NewOpponent() We are already in the process of finding an opponent, this might cause unexpected results");
        }
    }

    public static int CalculateNewOpponentCost(int refreshCount)
    {
        var exponent = GSProperties.ByIdAsFloat("pvp refresh cost exponent");
        var minGemCost = GSProperties.ByIdAsFloat("pvp refresh cost min");
        var levelMod = GSProperties.ByIdAsFloat("pvp refresh cost player level multiplier");

		// Example: with exponent 2, minimum 5, level multiplier 0.1, refreshCount 3 and level 11,
		// the cost is ceil((9 + 5) * (1 + 10 * 0.1)) = 28; at level 1 the multiplier is 1.
		return Mathf.CeilToInt((Mathf.Pow(refreshCount, exponent) + minGemCost) * (1 + (BlitzHelper.currentUser.GetLevel() - 1) * levelMod));
    }

    void OnGetOpponent(ServerObjects.ServerObj_Response response)
    {
        updatingOpponent = false;

        opponentData = response;

        if (onOpponentComplete != null)
        {
            onOpponentComplete(opponentData);
            onOpponentComplete = null;
        }
    }
    public void ClearCachedOpponent()
    {
        opponentData = null;
    }
}
