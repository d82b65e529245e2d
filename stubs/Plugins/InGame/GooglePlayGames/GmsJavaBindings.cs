// Stand-in for the Google Play Games plug-in's Java bindings (Com.Google.Android.Gms.*) that src's
// Result, ResultCallback and Stats interfaces name. There is no Android runtime here: a pending
// result never completes and the player stats result carries no stats.
namespace Com.Google.Android.Gms.Common.Api
{
    public class GoogleApiClient
    {
    }

    public class PendingResult<R>
    {
    }

    public class Status : Result
    {
        public int statusCode;

        public Status(int statusCode)
        {
            this.statusCode = statusCode;
        }

        public Status getStatus()
        {
            return this;
        }
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface PlayerStats
    {
    }

    public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
    {
        Com.Google.Android.Gms.Common.Api.Status mStatus;

        public Stats_LoadPlayerStatsResultObject(Com.Google.Android.Gms.Common.Api.Status status)
        {
            mStatus = status;
        }

        public PlayerStats getPlayerStats()
        {
            return null;
        }

        public Com.Google.Android.Gms.Common.Api.Status getStatus()
        {
            return mStatus;
        }
    }
}
