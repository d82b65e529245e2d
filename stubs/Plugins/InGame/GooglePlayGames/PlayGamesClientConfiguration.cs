// Stand-in for the Google Play Games plug-in's PlayGamesClientConfiguration and its Builder: what
// the sign-in asks for (server auth code, ID token).
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        public bool IsRequestingAuthCode { get; private set; }
        public bool IsForcingRefresh { get; private set; }
        public bool IsRequestingIdToken { get; private set; }

        /// <summary>
        /// This stub keeps only the auth code, refresh and ID token flags, while the plug-in's
        /// Builder also offers options such as EnableSavedGames, RequestEmail and AddOauthScope.
        /// </summary>
        public class Builder
        {
            bool mRequestAuthCode;
            bool mForceRefresh;
            bool mRequestIdToken;

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                mRequestAuthCode = true;
                mForceRefresh = forceRefresh;
                return this;
            }

            public Builder RequestIdToken()
            {
                mRequestIdToken = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration();
                configuration.IsRequestingAuthCode = mRequestAuthCode;
                configuration.IsForcingRefresh = mForceRefresh;
                configuration.IsRequestingIdToken = mRequestIdToken;
                return configuration;
            }
        }
    }
}
