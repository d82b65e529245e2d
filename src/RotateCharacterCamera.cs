/*
 * Moves the camera around a circle of m_Radius centred on its starting position, in the plane
 * perpendicular to its starting forward, at m_DegreesPerSecond. It keeps looking at one fixed
 * point on that forward axis, so the view wobbles around the target without drifting.
 */
using UnityEngine;

public class RotateCharacterCamera : MonoBehaviour
{
    public Transform m_LookAt;
    public float m_DegreesPerSecond = 5f;
    public float m_Radius = 0.1f;

    private Vector3 m_CenterPoint = Vector3.zero;
    private Vector3 m_Forward = Vector3.forward;
    private Vector3 m_LookAtPoint = Vector3.zero;
    private Vector3 m_Up = Vector3.up;


    public Vector3 GetOrigin()
    {
        return m_CenterPoint;
    }

    public Vector3 GetForward()
    {
        return m_Forward;
    }

    void Start()
    {
        if (m_LookAt == null)
        {
            return;
        }

        m_CenterPoint = transform.position;
        m_Up = transform.up;
        m_Forward = transform.forward;

        // Projects the target onto the forward axis, so the look point lies on the orbit's axis
        // rather than at the target itself.
        Vector3 lookDir = m_LookAt.position - m_CenterPoint;

        float projection = Vector3.Dot(lookDir, m_Forward);
        m_LookAtPoint = projection * m_Forward + m_CenterPoint;
    }

    void Update()
    {
        if (m_LookAt == null)
        {
            return;
        }

        // The angle comes from Time.time instead of accumulated deltas, so the position depends
        // only on elapsed time.
        Vector3 m_Offset = Quaternion.AngleAxis(m_DegreesPerSecond * Time.time, m_Forward) * (m_Radius * m_Up);
        transform.position = m_Offset + m_CenterPoint;
        transform.rotation = Quaternion.LookRotation(m_LookAtPoint - transform.position, m_Up);
    }
}
