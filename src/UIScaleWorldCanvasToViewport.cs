/*
 * Scales a world-space canvas to a camera's viewport. It does this once on enable, and again each
 * time CameraMovementController.onInitialized fires for a controller that
 * Core.Util.IsTransformMyChild relates to m_Camera. The handler is added in OnEnable and removed
 * in OnDisable, so a disabled instance does not rescale.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIScaleWorldCanvasToViewport : MonoBehaviour
{

    [SerializeField]
    private Canvas m_Canvas;
    [SerializeField]
    private Camera m_Camera;
    [SerializeField]
    private bool m_ResizeToMatchAspect;
    [SerializeField]
    private bool m_ResizeHeight = false;

    private void CameraMovementControllerInitialized(CameraMovementController cameraMovementController)
    {
        if (m_Camera != null && Core.Util.IsTransformMyChild(cameraMovementController.transform, m_Camera.transform))
        {
            ScaleToViewport();
        }
    }

    private void ScaleToViewport()
    {
        // Both references are serialized and may be unassigned, so scaling is skipped until both
        // are set.
        if (m_Canvas == null || m_Camera == null)
        {
            return;
        }
        Core.Util.ScaleWorldCanvasToViewport(m_Canvas, m_Camera, m_ResizeToMatchAspect, m_ResizeHeight);
    }

    private void OnEnable()
    {
        ScaleToViewport();
        CameraMovementController.onInitialized += CameraMovementControllerInitialized;
    }

    private void OnDisable()
    {
        CameraMovementController.onInitialized -= CameraMovementControllerInitialized;
    }
}
