namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// The status of a save game operation.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        /// <summary>
        /// The save was successful
        /// </summary>
        Success = 1,

        /// <summary>
        /// The operation timed out.
        /// </summary>
        TimeoutError = -1,

        /// <summary>
        /// An internal error occurred.
        /// </summary>
        InternalError = -2,

        /// <summary>
        /// Authentication is required before continuing the operation.
        /// </summary>
        AuthenticationError = -3,

        /// <summary>
        /// The client's inputs are wrong (for example, wrong
        /// filename, wrong conflict id, etc.)
        /// </summary>
        BadInputError = -4,
    }
}
