// Stand-in for the Google Play Games plug-in's status codes: CommonStatusCodes (results of the
// underlying Play services calls) and ResponseStatus (results handed to the game's callbacks).
namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        SuccessCached = -1,
        Success = 0,
        SignInRequired = 4,
        NetworkError = 7,
        InternalError = 8,
        Error = 13,
        Timeout = 15,
        Canceled = 16,
    }

    public enum ResponseStatus
    {
        Success = 1,
        SuccessWithStale = 2,
        LicenseCheckFailed = -1,
        InternalError = -2,
        NotAuthorized = -3,
        VersionUpdateRequired = -4,
        Timeout = -5,
    }
}
