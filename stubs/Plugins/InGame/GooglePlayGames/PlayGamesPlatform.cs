// Stand-in for the Google Play Games plug-in's PlayGamesPlatform: the social platform that Activate
// makes Social.Active. There is no Google account here: signing in fails (not signed in) unless a
// test's own call to SignInForTests has named the account that the next sign-in gets.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform sInstance;
        static string sTestAccountId;
        static string sTestAccountName;

        public static bool DebugLogEnabled;

        readonly PlayGamesClientConfiguration mConfiguration;
        readonly PlayGamesLocalUser mLocalUser;

        static PlayGamesPlatform()
        {
            PlayerLoop.OnReset += () =>
            {
                sInstance = null;
                sTestAccountId = null;
                sTestAccountName = null;
                DebugLogEnabled = false;
            };
        }

        PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            mConfiguration = configuration;
            mLocalUser = new PlayGamesLocalUser(this);
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (sInstance == null)
                    sInstance = new PlayGamesPlatform(PlayGamesClientConfiguration.DefaultConfiguration);
                return sInstance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            sInstance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        // Tests only: the account that the next Authenticate signs in; null makes sign-in fail again.
        public static void SignInForTests(string playerId, string userName)
        {
            sTestAccountId = playerId;
            sTestAccountName = userName;
        }

        public ILocalUser localUser
        {
            get { return mLocalUser; }
        }

        public void Authenticate(Action<bool> callback)
        {
            bool success = sTestAccountId != null;
            mLocalUser.SetSignedIn(success ? sTestAccountId : null, success ? sTestAccountName : null);
            if (DebugLogEnabled)
                Debug.Log("PlayGamesPlatform: sign-in " + (success ? "succeeded" : "failed: no account"));
            if (callback != null)
                callback(success);
        }

        public bool IsAuthenticated()
        {
            return mLocalUser.authenticated;
        }

        public void SignOut()
        {
            mLocalUser.SetSignedIn(null, null);
        }

        // Scores and achievements go nowhere; they count as reported only for a signed-in player.
        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
                callback(IsAuthenticated());
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
                callback(IsAuthenticated());
        }

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }

        // Given only to a signed-in player whose configuration asks for it.
        public string GetServerAuthCode()
        {
            if (!IsAuthenticated() || !mConfiguration.IsRequestingAuthCode)
                return null;
            return "authcode-" + mLocalUser.id;
        }
    }

    // The player of a PlayGamesPlatform: empty id and name until signed in; no friends.
    public class PlayGamesLocalUser : ILocalUser
    {
        readonly PlayGamesPlatform mPlatform;
        string mId = string.Empty;
        string mUserName = string.Empty;

        internal PlayGamesLocalUser(PlayGamesPlatform platform)
        {
            mPlatform = platform;
        }

        internal void SetSignedIn(string id, string userName)
        {
            authenticated = id != null;
            mId = id ?? string.Empty;
            mUserName = userName ?? string.Empty;
        }

        public bool authenticated { get; private set; }

        public string id
        {
            get { return mId; }
        }

        public string userName
        {
            get { return mUserName; }
        }

        public bool underage
        {
            get { return false; }
        }

        public IUserProfile[] friends
        {
            get { return new IUserProfile[0]; }
        }

        public bool isFriend
        {
            get { return false; }
        }

        public UserState state
        {
            get { return authenticated ? UserState.Online : UserState.Offline; }
        }

        public void Authenticate(Action<bool> callback)
        {
            mPlatform.Authenticate(callback);
        }

        public void Authenticate(Action<bool, string> callback)
        {
            mPlatform.Authenticate(success =>
            {
                if (callback != null)
                    callback(success, success ? null : "Not signed in");
            });
        }
    }
}
