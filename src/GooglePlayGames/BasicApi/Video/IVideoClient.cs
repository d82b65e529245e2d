using System;

namespace GooglePlayGames.BasicApi.Video
{
    /// <summary>
    /// Access video recording and broadcasting capabilities of the device.
    /// </summary>
    public interface IVideoClient
    {
        /// <summary>
        /// Gets the video recording and broadcasting capabilities of the device.
        /// </summary>
        /// <param name="callback">This callback will be invoked when the
        /// capabilities fetch is completed.</param>
        void GetCaptureCapabilities(Action<ResponseStatus, VideoCapabilities> callback);

        /// <summary>
        /// Shows the capture overlay.
        /// </summary>
        void ShowCaptureOverlay();

        /// <summary>
        /// Gets the state of the video recording and broadcasting capabilities.
        /// </summary>
        /// <param name="callback">This callback will be invoked when the
        /// capture state fetch is completed.</param>
        void GetCaptureState(Action<ResponseStatus, VideoCaptureState> callback);

        /// <summary>
        /// Determines if the specified capture mode is available.
        /// </summary>
        /// <param name="captureMode">The requested capture mode.</param>
        /// <param name="callback">This callback will be invoked when whether the
        /// capture is available.</param>
        void IsCaptureAvailable(VideoCaptureMode captureMode, Action<ResponseStatus, bool> callback);

        /// <summary>
        /// Determines whether any capture mode is supported on this device.
        /// </summary>
        /// <returns><c>true</c> if capture is supported, <c>false</c> otherwise.</returns>
        bool IsCaptureSupported();

        /// <summary>
        /// Registers a listener for CaptureOverlayStateListener events.
        /// </summary>
        /// <param name="listener">The listener to register.</param>
        void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener);

        /// <summary>
        /// Unregisters the listener for CaptureOverlayStateListener events.
        /// </summary>
        void UnregisterCaptureOverlayStateChangedListener();
    }
}
