namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Status of a selection via UI.
    /// </summary>
    public enum SelectUIStatus
    {
        /// <summary>
        /// User has selected.
        /// </summary>
        SavedGameSelected = 1,

        /// <summary>
        /// The user closed the UI.
        /// </summary>
        UserClosedUI = 2,

        /// <summary>
        /// Internal error.
        /// </summary>
        InternalError = -1,

        /// <summary>
        /// Timeout on waiting for selection.
        /// </summary>
        TimeoutError = -2,

        /// <summary>
        /// Authentication is required before continuing the operation.
        /// </summary>
        AuthenticationError = -3,

        /// <summary>
        /// The client's inputs are wrong.
        /// </summary>
        BadInputError = -4,
    }
}
