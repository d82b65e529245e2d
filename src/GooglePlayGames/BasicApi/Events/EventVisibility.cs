namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Visibility of an event.
    /// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// The event itself and how much progress the player has made toward it is
        /// not revealed to users, but system-wide notifications are sent when players
        /// make progress.
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// Players can see the event, and it appears in the aggregated list of
        /// in-game events.
        /// </summary>
        Revealed = 2,
    }
}
