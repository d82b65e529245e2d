namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Metadata about a saved game.
    /// </summary>
    public interface ISavedGameMetadata
    {
        /// <summary>
        /// Gets a value indicating whether this save is open.
        /// </summary>
        /// <value><c>true</c> if this save is open; otherwise, <c>false</c>.</value>
        bool IsOpen { get; }

        /// <summary>
        /// Gets the filename of this save.
        /// </summary>
        /// <value>The filename.</value>
        string Filename { get; }

        /// <summary>
        /// Gets the description of the saved data.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }

        /// <summary>
        /// Gets the URL to the cover image of this saved game.
        /// </summary>
        /// <value>The cover image URL.</value>
        string CoverImageURL { get; }

        /// <summary>
        /// Gets the total time played for this saved game.
        /// </summary>
        /// <value>The total time played.</value>
        System.TimeSpan TotalTimePlayed { get; }

        /// <summary>
        /// Gets the last modified timestamp.
        /// </summary>
        /// <value>The last modified timestamp.</value>
        System.DateTime LastModifiedTimestamp { get; }
    }
}
