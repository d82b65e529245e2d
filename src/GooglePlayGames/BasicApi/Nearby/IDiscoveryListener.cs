namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface for a listener used to manage the lifecycle of endpoint discovery.
    /// </summary>
    public interface IDiscoveryListener
    {
        /// <summary>
        /// Notification when an endpoint is discovered that the local device
        /// can connect to.
        /// </summary>
        /// <param name="discoveredEndpoint">The endpoint found.</param>
        void OnEndpointFound(EndpointDetails discoveredEndpoint);

        /// <summary>
        /// Notification when a previously discovered endpoint is lost and no
        /// longer available to connect to.
        /// </summary>
        /// <param name="lostEndpointId">The id of the endpoint lost.</param>
        void OnEndpointLost(string lostEndpointId);
    }
}
