using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Client for Play Games events. Fetch results come back through callbacks paired with a
    /// ResponseStatus; check it before using the list or event. IncrementEvent takes a uint, so
    /// steps cannot be negative, and it has no callback, so there is no completion signal.
    /// </summary>
    public interface IEventsClient
    {
        /// <summary>
        /// Fetches all events
        /// </summary>
        /// <param name="source">Data Source to pull events from. Cached events may be returned more quickly.</param>
        /// <param name="callback">The callback to receive the list of fetched events.</param>
        void FetchAllEvents(
            DataSource source,
            System.Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>
        /// Fetches a specific event.
        /// </summary>
        /// <param name="source">Data Source to pull events from. Cached events may be returned more quickly.</param>
        /// <param name="eventId">Identifier of the event to fetch.</param>
        /// <param name="callback">The callback to receive the requested event.</param>
        void FetchEvent(
            DataSource source,
            string eventId,
            System.Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increments an event by a specified number of steps.
        /// </summary>
        /// <param name="eventId">The identifier of the event to increment.</param>
        /// <param name="stepsToIncrement">The number of steps to increment it by.</param>
        void IncrementEvent(string eventId, uint stepsToIncrement);

    }
}
