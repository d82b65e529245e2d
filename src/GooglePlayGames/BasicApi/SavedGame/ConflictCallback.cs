namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Conflict callback invoked by the conflict resolution framework
    /// when a conflict is detected during a game save.
    /// </summary>
    /// <param name="resolver">The resolver to notify when the conflict
    /// can be resolved.</param>
    /// <param name="original">The original metadata.</param>
    /// <param name="originalData">The original (server side) data
    /// corresponding to the metadata.</param>
    /// <param name="unmerged">The unmerged metadata.</param>
    /// <param name="unmergedData">The unmerged (local) data corresponding
    /// to the metadata.</param>
    public delegate void ConflictCallback(
        IConflictResolver resolver,
        ISavedGameMetadata original, byte[] originalData,
        ISavedGameMetadata unmerged, byte[] unmergedData);
}
