namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// Delegate called in response to a match involving yourself.
    /// </summary>
    /// <param name="match">Match data.</param>
    /// <param name="shouldAutoLaunch">If set to <c>true</c> the game should
    /// automatically launch the match screen.</param>
    public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
