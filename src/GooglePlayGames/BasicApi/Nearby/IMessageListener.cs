namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface for a listener to receive messages from the "client" radio.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// Callback into the game when a message is received.
        /// </summary>
        /// <param name="remoteEndpointId">Remote endpoint identifier.</param>
        /// <param name="data">Data payload.</param>
        /// <param name="isReliableMessage">If set to <c>true</c> is reliable message.</param>
        void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);

        /// <summary>
        /// Indication that the remote endpoint has been disconnected.
        /// </summary>
        /// <param name="remoteEndpointId">Remote endpoint identifier that corresponds
        /// to the original connection request id.</param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
