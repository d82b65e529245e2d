namespace GooglePlayGames.BasicApi.Video
{
    /// <summary>
    /// Callbacks for listening to changes in capture overlay state.
    /// Register for callbacks with
    /// <see cref="GooglePlayGames.BasicApi.Video.IVideoClient.RegisterCaptureOverlayStateChangedListener"/>
    /// to monitor changes in the capture overlay.
    /// </summary>
    public interface CaptureOverlayStateListener
    {
        /// <summary>
        /// Callback when the capture overlay UI has changed state.
        /// </summary>
        /// <param name="overlayState">The new state of capture overlay.</param>
        void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);
    }
}
