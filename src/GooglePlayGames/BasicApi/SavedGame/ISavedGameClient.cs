namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Saved-game operations for the signed-in player. Every save goes through an open call first,
    /// and opening a filename that does not exist creates it. Pass the metadata returned by a
    /// successful open, or by CommitUpdate, to ReadBinaryData and CommitUpdate; ReadBinaryData
    /// assumes metadata from one of those. Automatic resolution applies the given
    /// ConflictResolutionStrategy without asking the game. Manual resolution hands the game an
    /// IConflictResolver and both versions, and their bytes are included only when
    /// prefetchDataOnConflict is true. All results arrive by callback with a
    /// SavedGameRequestStatus: Success is 1 and every error is negative, so a check for status &gt;
    /// 0 accepts only success. maxDisplayedSavedGames is unsigned, so the UI limit cannot be
    /// negative. Delete takes no callback, so its completion is not reported through this
    /// interface.
    /// </summary>
    public interface ISavedGameClient
    {
        /// <summary>
        /// Options when opening a new game snapshot. If an existing save game is not
        /// found with the specified filename, then a new one will be created.
        /// Use the <see cref="GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy"/>
        /// to provide a conflict resolution strategy that will be applied automatically
        /// by the conflict resolution framework if a conflict is detected.
        /// </summary>
        /// <param name="filename">Filename of the saved game.</param>
        /// <param name="source">Source of the saved game object.</param>
        /// <param name="resolutionStrategy">Conflict Resolution Strategy to apply automatically if a (recoverable) conflict occurs.</param>
        /// <param name="callback">Callback to invoke when the open request is complete.
        /// Results are as specified by the automatic conflict resolution strategy used.
        /// See <see cref="GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy"/></param>
        void OpenWithAutomaticConflictResolution(
            string filename,
            DataSource source,
            ConflictResolutionStrategy resolutionStrategy,
            System.Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Options when opening a new game snapshot. If an existing save game is not
        /// found with the specified filename, then a new one will be created.
        /// If a conflict occurs, the conflict will not be auto-resolved, and will
        /// need to be manually resolved.
        /// </summary>
        /// <param name="filename">Filename to open the save game under.</param>
        /// <param name="source">Source of the saved game object.</param>
        /// <param name="prefetchDataOnConflict">If set to <c>true</c> the conflict
        /// payload will contain the saved game contents.</param>
        /// <param name="conflictCallback">Callback to invoke to resolve a conflict
        /// if one is detected.</param>
        /// <param name="completedCallback">Callback to invoked when the open is complete.</param>
        void OpenWithManualConflictResolution(
            string filename,
            DataSource source,
            bool prefetchDataOnConflict,
            ConflictCallback conflictCallback,
            System.Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        /// <summary>
        /// Reads the game data from the given saved game object.
        /// This method assumes the metadata given is from a successful open
        /// or write operation.
        /// </summary>
        /// <param name="metadata">The saved game to load the bytes from.</param>
        /// <param name="completedCallback">Callback invoked when read of data
        /// is complete.</param>
        void ReadBinaryData(
            ISavedGameMetadata metadata,
            System.Action<SavedGameRequestStatus, byte[]> completedCallback);

        /// <summary>
        /// Internal UI to help choose from among all of the saves for this game. Allows for renaming, rearranging,
        /// selecting, and deleting those saves. Will also provide a visual representation for all of those saves.
        /// </summary>
        /// <param name="uiTitle">The title for the dialog.</param>
        /// <param name="maxDisplayedSavedGames">Max number of snapshots
        /// to show in the UI.</param>
        /// <param name="showCreateSaveUI">The flag if we should show the
        /// create (+) UI in the UI.</param>
        /// <param name="showDeleteSaveUI">The flag if we should show the
        /// delete UI in the UI.</param>
        /// <param name="callback">Callback to invoke to complete the action.</param>
        void ShowSelectSavedGameUI(
            string uiTitle,
            uint maxDisplayedSavedGames,
            bool showCreateSaveUI,
            bool showDeleteSaveUI,
            System.Action<SelectUIStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Commit an update to this saved game.
        /// </summary>
        /// <param name="metadata">Metadata of the savegame.</param>
        /// <param name="updateForMetadata">The metadata update to apply.</param>
        /// <param name="updatedBinaryData">Bytes to save for this snapshot.</param>
        /// <param name="callback">Callback on completion.</param>
        void CommitUpdate(
            ISavedGameMetadata metadata,
            SavedGameMetadataUpdate updateForMetadata,
            byte[] updatedBinaryData,
            System.Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        /// <summary>
        /// Fetches all saved games belonging to the currently signed in player.
        /// </summary>
        /// <param name="source">Source to read saved games from. Some implementations may
        /// return cached results more quickly while reconciling with the network in the background.</param>
        /// <param name="callback">Callback to receive the results of the fetch.</param>
        void FetchAllSavedGames(
            DataSource source,
            System.Action<SavedGameRequestStatus, System.Collections.Generic.List<ISavedGameMetadata>> callback);

        /// <summary>
        /// Delete the specified saved game.
        /// </summary>
        /// <param name="metadata">Metadata of the savegame.</param>
        void Delete(ISavedGameMetadata metadata);
    }
}
