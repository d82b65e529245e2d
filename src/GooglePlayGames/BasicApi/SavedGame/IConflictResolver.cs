namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict resolver that can be invoked by the caller of the
    /// conflict callback.
    /// </summary>
    public interface IConflictResolver
    {
        /// <summary>
        /// Choose the metadata to apply, as requested.
        /// The saved game state is set to the snapshot provided with the
        /// <see cref="GooglePlayGames.BasicApi.SavedGame.ConflictCallback"/> parameter.
        /// </summary>
        /// <param name="chosenMetadata">The metadata to choose.</param>
        void ChooseMetadata(ISavedGameMetadata chosenMetadata);

        /// <summary>
        /// Resolves the conflict by applying the given metadata update to the
        /// given metadata.
        /// This method updates the metadata as specified and resolves the conflict.
        /// </summary>
        /// <param name="chosenMetadata">The metadata to choose.</param>
        /// <param name="metadataUpdate">The update to apply</param>
        /// <param name="updatedData">The data to commit with the metadata update.</param>
        void ResolveConflict(
            ISavedGameMetadata chosenMetadata,
            SavedGameMetadataUpdate metadataUpdate,
            byte[] updatedData);
    }
}
