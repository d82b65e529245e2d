using UnityEngine;

/// <summary>
/// How the battle camera looks at a group: its position and the point it looks at, relative to the
/// group's origin, and its field of view.
/// </summary>
public class CameraOrientation2 : ScriptableObject
{
	public Vector3 m_CameraPositionOffset = new Vector3(6f, 5f, -6f);
	public Vector3 m_CameraLookPointOffset = new Vector3(0f, 1f, 4f);
	public float m_FieldOfView = 40f;
}
