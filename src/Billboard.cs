/*
 * Turns this object every frame so its forward axis points toward a camera, defaulting to the main
 * camera when none is set. With an origin, the object is also placed between origin and camera at
 * a fixed distance. The mode can flatten one axis of the facing direction or copy the camera's own
 * view direction.
 */
using UnityEngine;
using Core;

public class Billboard : MonoBehaviour
{
    public enum Mode
    {
        None,
        LockXAxis,
        LockYAxis,
        LockZAxis,
        MatchCamera,
        MatchCameraInv,
    }

    public Camera m_Camera;
    public Transform m_Origin;
    public float m_DistanceFromOrigin;
    public Vector3 m_OffsetFromOrigin = Vector3.zero;
    public Mode m_Mode;

    void OnEnable()
    {
        if (m_Camera == null)
        {
            m_Camera = Camera.main;
        }
        // Orients at once on enable, so the first rendered frame already faces the camera.
        Update();
    }

    void Update()
    {
        if (m_Camera == null)
        {
            return;
        }

        Vector3 forward = m_Camera.transform.position - transform.position;
        if (m_Origin != null)
        {
            // Measuring from the origin instead of this object keeps the object's own placement
            // from feeding back into its direction.
            forward = m_Camera.transform.position - m_Origin.transform.position;
        }

        // Prevent null forward vector at time of camera switch
        if (forward.magnitude < Util.EPSILON)
        {
            return;
        }

        // Set distance before clearing height componenet
        if (m_Origin != null)
        {
            // Example: origin at (0,0,0), zero offset, distance 2 and camera at (0,0,10) puts the
            // object at (0,0,2).
            transform.position = m_Origin.position + m_OffsetFromOrigin + forward.normalized * m_DistanceFromOrigin;
        }

        // Zeroing one component lets the object turn only within the remaining plane; LockYAxis
        // keeps it upright.
        if (m_Mode == Mode.LockXAxis)
        {
            forward.x = 0;
        }
        else if (m_Mode == Mode.LockYAxis)
        {
            forward.y = 0;
        }
        else if (m_Mode == Mode.LockZAxis)
        {
            forward.z = 0;
        }
        else if (m_Mode == Mode.MatchCamera)
        {
            // Copies the camera's view direction instead of aiming at the camera, so all such
            // objects stay parallel.
            forward = m_Camera.transform.forward;
        }
        else if (m_Mode == Mode.MatchCameraInv)
        {
            forward = -m_Camera.transform.forward;
        }

        // Prevent forward vector at right angles to vertical plane in Z-axis Lock mode
        if (forward.magnitude < Util.EPSILON)
        {
            return;
        }
        transform.rotation = Quaternion.LookRotation(forward.normalized);
    }
}
