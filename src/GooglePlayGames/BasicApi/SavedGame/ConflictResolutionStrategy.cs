namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Constants for conflict resolution.
    /// </summary>
    public enum ConflictResolutionStrategy
    {
        /// <summary>
        /// Use metadata from the snapshot that played the longest.
        /// Resolve conflict by setting the choice to the snapshot that was
        /// played for the longest amount of time. This means that it has
        /// more content than the other snapshots.
        /// </summary>
        UseLongestPlaytime = 0,

        /// <summary>
        /// Use server metadata.
        /// </summary>
        UseOriginal = 1,

        /// <summary>
        /// Use metadata of the conflicting snapshot.
        /// </summary>
        UseUnmerged = 2,

        /// <summary>
        /// Use metadata chosen by user.
        /// </summary>
        UseManual = 3,

        /// <summary>
        /// Use snapshot that was marked as last known good.
        /// </summary>
        UseLastKnownGood = 4,

        /// <summary>
        /// Use the snapshot that was most recently saved.
        /// </summary>
        UseMostRecentlySaved = 5,
    }
}
