/*
 * Draws a frame of four quads around a 16:9 rectangle centred on this transform, and exposes the
 * rectangle's world size and bounds. Update creates any missing quads and their parent once. On
 * every call it then reapplies names, parenting, material, scale and position, so edits to width,
 * thickness or the transform show at once, in the editor as well as at runtime. OnDrawGizmos
 * outlines the same rectangle in red.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScreenBoundingBox : MonoBehaviour 
{
    /// <summary>
    /// Width in local units; the height is derived as width * 9/16.
    /// </summary>
    [SerializeField]
    private float m_Width = 0;
    [SerializeField]
    private Material m_ScreenBoundaryMaterial = null;

    /// <summary>
    /// Hidden but serialized, so the generated objects are saved with the scene and reused instead
    /// of being recreated.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Transform m_BoundaryParent = null;
    [HideInInspector]
    [SerializeField]
    private Transform m_UpperScreenBoundary = null;
    [HideInInspector]
    [SerializeField]
    private Transform m_LowerScreenBoundary = null;
    [HideInInspector]
    [SerializeField]
    private Transform m_LeftScreenBoundary = null;
    [HideInInspector]
    [SerializeField]
    private Transform m_RightScreenBoundary = null;
    [SerializeField]
    private float m_ScreenBoundaryThickness = 1.0f;

    public float GetWidth()
    {
        // World size. For example, width 16 under a lossyScale of (2,2,1) gives 32 wide and
        // 16*9/16*2 = 18 high.
        return m_Width * transform.lossyScale.x;
    }

    public float GetHeight()
    {
        return (m_Width * 9.0f/16.0f) * transform.lossyScale.y;
    }

    public Bounds CalculateBounds()
    {
        // The z size is 0, and Bounds is axis-aligned, so rotation of the transform is not
        // reflected.
        return new Bounds(transform.position, new Vector3(GetWidth(), GetHeight(), 0.0f));
    }

    void Start()
    {
        Update();
    }

    void Update()
    {
        if (m_BoundaryParent == null)
            m_BoundaryParent = new GameObject().transform;

        if (m_UpperScreenBoundary == null)
            m_UpperScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
        if (m_LowerScreenBoundary == null)
            m_LowerScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
        if (m_LeftScreenBoundary == null)
            m_LeftScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;
        if (m_RightScreenBoundary == null)
            m_RightScreenBoundary = GameObject.CreatePrimitive(PrimitiveType.Quad).transform;

        m_BoundaryParent.gameObject.name = gameObject.name + "_BoundingBox";
        m_UpperScreenBoundary.gameObject.name = gameObject.name + "_UpperScreenBoundary";
        m_LowerScreenBoundary.gameObject.name = gameObject.name + "_LowerScreenBoundary";
        m_LeftScreenBoundary.gameObject.name = gameObject.name + "_LeftScreenBoundary";
        m_RightScreenBoundary.gameObject.name = gameObject.name + "_RightScreenBoundary";

        m_BoundaryParent.SetParent(transform);
        m_UpperScreenBoundary.SetParent(m_BoundaryParent);
        m_LowerScreenBoundary.SetParent(m_BoundaryParent);
        m_LeftScreenBoundary.SetParent(m_BoundaryParent);
        m_RightScreenBoundary.SetParent(m_BoundaryParent);

        m_BoundaryParent.localRotation = Quaternion.identity;
        m_UpperScreenBoundary.localRotation = Quaternion.identity;
        m_LowerScreenBoundary.localRotation = Quaternion.identity;
        m_LeftScreenBoundary.localRotation = Quaternion.identity;
        m_RightScreenBoundary.localRotation = Quaternion.identity;

        // In play mode each quad gets its own material instance. In edit mode sharedMaterial is
        // set instead, because .material would create material copies outside play mode.
        if (Application.isPlaying)
        {
            m_UpperScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_LowerScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_LeftScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
            m_RightScreenBoundary.GetComponent<MeshRenderer>().material = m_ScreenBoundaryMaterial;
        }
        else
        {
            m_UpperScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_LowerScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_LeftScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
            m_RightScreenBoundary.GetComponent<MeshRenderer>().sharedMaterial = m_ScreenBoundaryMaterial;
        }

        // Clamps inspector values: width can't go negative, and thickness stays at least 0.25.
        m_Width = Mathf.Max(0.0f, m_Width);
        m_ScreenBoundaryThickness = Mathf.Max(0.25f, m_ScreenBoundaryThickness);

        // Cancels this transform's scale, so the sizes below, which GetWidth and GetHeight have
        // already scaled, aren't scaled twice.
        m_BoundaryParent.localScale = new Vector3(1.0f / transform.lossyScale.x, 1.0f / transform.lossyScale.y, 1.0f / transform.lossyScale.z);
        m_BoundaryParent.localPosition = Vector3.zero;

        // Top and bottom bars span the width plus both thicknesses so they cover the corners. For
        // example, a 16x9 box with thickness 1 gets 18x1 bars on top and bottom and 1x11 side
        // bars.
        m_UpperScreenBoundary.localScale = new Vector3(GetWidth() + m_ScreenBoundaryThickness * 2.0f, m_ScreenBoundaryThickness, 1.0f);
        m_LowerScreenBoundary.localScale = new Vector3(GetWidth() + m_ScreenBoundaryThickness * 2.0f, m_ScreenBoundaryThickness, 1.0f);
        m_LeftScreenBoundary.localScale = new Vector3(m_ScreenBoundaryThickness, GetHeight() + m_ScreenBoundaryThickness * 2.0f, 1.0f);
        m_RightScreenBoundary.localScale = new Vector3(m_ScreenBoundaryThickness, GetHeight() + m_ScreenBoundaryThickness * 2.0f, 1.0f);

        // Each bar's centre sits half a thickness beyond its edge, so its inner edge touches the
        // rectangle. In the 16x9 example the top bar is at +5 and the right bar at +8.5.
        m_UpperScreenBoundary.transform.position = transform.position + transform.up * (GetHeight() / 2.0f + m_ScreenBoundaryThickness * 0.5f);
        m_LowerScreenBoundary.transform.position = transform.position + transform.up * (GetHeight() / -2.0f - m_ScreenBoundaryThickness * 0.5f);
        m_LeftScreenBoundary.transform.position = transform.position + transform.right * (GetWidth() / -2.0f - m_ScreenBoundaryThickness * 0.5f);
        m_RightScreenBoundary.transform.position = transform.position + transform.right * (GetWidth() / 2.0f + m_ScreenBoundaryThickness * 0.5f);

        // Moves the bars 0.01 units against forward, so they sit just off the rectangle's plane.
        m_UpperScreenBoundary.transform.position += transform.forward * -0.01f;
        m_LowerScreenBoundary.transform.position += transform.forward * -0.01f;
        m_LeftScreenBoundary.transform.position += transform.forward * -0.01f;
        m_RightScreenBoundary.transform.position += transform.forward * -0.01f;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        
        // Corners go top-right, bottom-right, bottom-left, top-left; the modulo joins the last
        // corner back to the first to close the outline.
        Vector3[] boundaryCornerPositions = new Vector3[]
        {
            transform.position + transform.up * (GetHeight() / 2.0f) + transform.right * (GetWidth() / 2.0f),
            transform.position + transform.up * (GetHeight() / -2.0f) + transform.right * (GetWidth() / 2.0f),
            transform.position + transform.up * (GetHeight() / -2.0f) + transform.right * (GetWidth() / -2.0f),
            transform.position + transform.up * (GetHeight() / 2.0f) + transform.right * (GetWidth() / -2.0f),
        };

        for (int i = 0; i < boundaryCornerPositions.Length; ++i)
            Gizmos.DrawLine(boundaryCornerPositions[(i + 1) % boundaryCornerPositions.Length], boundaryCornerPositions[i]);
    }
}
