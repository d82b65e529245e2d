namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Enumeration of possible initialization status responses.
    /// </summary>
    public enum InitializationStatus
    {
        /// <summary>
        /// Indicates a successful status.
        /// </summary>
        Success,

        /// <summary>
        /// Indicates the underlying service is out of date and needs to be upgraded.
        /// </summary>
        VersionUpdateRequired,

        /// <summary>
        /// Indicates an internal error of some kind.
        /// </summary>
        InternalError,
    }
}
