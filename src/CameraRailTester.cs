/*
 * Positions this camera along the scene's player rail, in the editor as well as in play, so camera
 * presets can be previewed. Each Update looks up the RailManager and the rail movement settings
 * until both are found. It then turns a 1-based segment index plus a fraction into a point between
 * the first and last waypoint of that segment, using the preset for the current map. Boss mode
 * swaps in the boss preset and holds the final position at the last waypoint. The field of view
 * taken from the preset is reapplied on every render.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CameraRailTester : MonoBehaviour
{
	/// <summary>
	/// -9999 marks "no map resolved"; Update writes it back whenever a dependency is missing, which
	/// forces UpdateMapID to run once both are found.
	/// </summary>
	public int m_CurrentMapID = -9999;
	public string m_CurrentCameraSettings = string.Empty;

	public int m_SegmentIndex = 1;
	public float m_SegmentPercent = 0.0f;
	public bool m_Boss = false;

	/// <summary>
	/// Copy of m_Boss taken at the last UpdateMapID, so flipping m_Boss in the inspector triggers a
	/// refresh.
	/// </summary>
	private bool m_BossCheck = false;

	/// <summary>
	/// Starts at -1 so UpdateFOV uses the default FOV until a preset supplies a value above
	/// EPSILON.
	/// </summary>
	private float m_FOV = -1.0f;

	private RailManager m_RailManager = null;
	private RailMovementSettings2 m_RailMovementSettings = null;

	private void UpdateFOV()
	{
		Camera attached = GetComponent<Camera>();

		if(m_FOV > Core.Util.EPSILON)
		{
			CameraMovementController.SetFOV(attached, m_FOV);
		}
		else
		{
			CameraMovementController.SetFOV(attached, CameraMovementController.DEFAULT_FOV);
		}
	}

	/// <summary>
	/// Runs on every render, so the FOV is set again even on frames where Update returns early.
	/// </summary>
	private void OnRenderObject()
	{
		UpdateFOV();
	}

	/// <summary>
	/// Also copies the boss flag onto the player rail and records the chosen preset's name, or
	/// "Null", for display in the inspector.
	/// </summary>
	private void UpdateMapID()
	{
		m_CurrentMapID = m_RailManager.GetMapID();
		m_BossCheck = m_Boss;
		m_RailManager.m_PlayerRail.mBossRail = m_Boss;

		CameraOrientation2 preset = m_RailMovementSettings.FindCameraOrientation(m_CurrentMapID, m_Boss);
		m_CurrentCameraSettings = (preset != null) ? preset.name : "Null";
	}

	private void Update()
	{
		if(m_RailManager == null)
		{
			m_RailManager = GameObject.FindObjectOfType<RailManager>();
		}

		if(m_RailMovementSettings == null)
		{
			m_RailMovementSettings = RailManager.LoadRailMovementSettings();
		}

		// When either dependency is missing, the camera is left where it is and the reason is
		// shown in m_CurrentCameraSettings.
		if(m_RailManager == null || m_RailMovementSettings == null)
		{
			m_CurrentMapID = -9999;
			m_CurrentCameraSettings = (m_RailManager == null) ? "No RailManager in scene." : "Cannot find RailMovementSettings file.";
			return;
		}

		if(m_CurrentMapID != m_RailManager.GetMapID() || m_BossCheck != m_Boss)
		{
			UpdateMapID();
		}

		// A rail with N > 1 segments gives N + 1 index positions, the last meaning "end of the
		// final segment"; 3 segments give indices 1 to 4, while a single segment gives only index
		// 1.
		int iTotalSegments = (m_RailManager.m_PlayerRail.GetSegmentCount() > 1) ? m_RailManager.m_PlayerRail.GetSegmentCount()+1 : 1;

		// A fraction past 1 carries into the next index, e.g. index 2 at 1.3 becomes index 3 at
		// 0.3. Only one step is taken per Update, so 2.5 becomes 1.5 and is then clamped to 1.
		if(m_SegmentPercent > 1 + Core.Util.EPSILON && m_SegmentIndex < iTotalSegments)
		{
			m_SegmentPercent = m_SegmentPercent - 1.0f;
			m_SegmentIndex++;
		}

		// A negative fraction borrows from the previous index in the same way: index 3 at -0.2
		// becomes index 2 at 0.8.
		if(m_SegmentPercent < 0 - Core.Util.EPSILON && m_SegmentIndex > 1)
		{
			m_SegmentPercent = m_SegmentPercent + 1.0f;
			m_SegmentIndex--;
		}

		m_SegmentIndex = Mathf.Clamp(m_SegmentIndex, 1, iTotalSegments);
		m_SegmentPercent = Mathf.Clamp01(m_SegmentPercent);

		// At the final index the stored fraction is zeroed, and fPercent is forced to 1 below, so
		// the camera sits at the end of the last real segment.
		if(m_SegmentIndex == iTotalSegments)
		{
			m_SegmentPercent = 0.0f;
		}

		// Index positions map to 0-based segments, clamped so the extra final position reuses the
		// last segment: with 3 segments, index 4 gives segment 2.
		int iSegment = Mathf.Clamp(m_SegmentIndex - 1, 0, m_RailManager.m_PlayerRail.GetSegmentCount()-1);
		float fPercent = (m_SegmentIndex == iTotalSegments) ? 1 : m_SegmentPercent;
		// Segment distance divided by SPEED gives travel time, and lengthToM1 removes
		// BOSSINTRO_READY_TIME from it.
		float segmentLength = m_RailManager.m_PlayerRail.GetActiveSegment(iSegment).distance / CharacterMovementController.SPEED;
		float lengthToM1 = segmentLength - RailManager.BOSSINTRO_READY_TIME;

		// In boss mode on the last two indices the fraction is scaled by lengthToM1 /
		// segmentLength: a 10 s segment with a 2 s ready time turns fPercent 1 into 0.8. The final
		// index takes the boss branch below, which ignores fPercent.
		if(m_Boss && m_SegmentIndex >= iTotalSegments - 1)
		{
			fPercent *= (lengthToM1 / segmentLength);
		}

		// A segment with no waypoints leaves the camera where it was.
		if(m_RailManager.m_PlayerRail.GetActiveSegment(iSegment).mWaypoints.Length < 1)
		{
			return;
		}

		// Only the first and last waypoints are used, so the camera moves in a straight line
		// between them and skips any waypoints in between.
		int firstWaypointIndex = 0;
		int lastWaypointIndex = m_RailManager.m_PlayerRail.GetActiveSegment(iSegment).mWaypoints.Length - 1;

		Waypoint wp0 = m_RailManager.m_PlayerRail.GetActiveSegment(iSegment).mWaypoints[firstWaypointIndex];
		Waypoint wp1 = m_RailManager.m_PlayerRail.GetActiveSegment(iSegment).mWaypoints[lastWaypointIndex];

		if(wp0 == null || wp1 == null)
		{
			return;
		}

		// The boss end position is fixed at the last waypoint with the boss preset and is not
		// interpolated.
		if(m_Boss && m_SegmentIndex == iTotalSegments)
		{
			CameraOrientation2 preset = m_RailMovementSettings.FindCameraOrientation(m_CurrentMapID, true);

			if(preset == null)
			{
				return;
			}

			m_FOV = preset.m_FieldOfView;
			UpdateFOV();

			// Preset offsets are in the waypoint's local space; MultiplyPoint turns them into
			// world positions.
			Vector3 targetPosition = wp1.transform.localToWorldMatrix.MultiplyPoint(preset.m_CameraPositionOffset);
			Vector3 lookWorld = wp1.transform.localToWorldMatrix.MultiplyPoint(preset.m_CameraLookPointOffset);

			transform.position = targetPosition;
			transform.rotation = Quaternion.LookRotation((lookWorld - transform.position).normalized);
		}
		else
		{
			// Every other position uses the non-boss preset, even when m_Boss is set.
			CameraOrientation2 preset = m_RailMovementSettings.FindCameraOrientation(m_CurrentMapID, false);			

			if(preset == null)
			{
				return;
			}

			m_FOV = preset.m_FieldOfView;
			UpdateFOV();

			Vector3 targetStart = wp0.transform.localToWorldMatrix.MultiplyPoint(preset.m_CameraPositionOffset);
			Vector3 targetEnd = wp1.transform.localToWorldMatrix.MultiplyPoint(preset.m_CameraPositionOffset);

			Vector3 lookStart = wp0.transform.localToWorldMatrix.MultiplyPoint(preset.m_CameraLookPointOffset);
			Vector3 lookEnd = wp1.transform.localToWorldMatrix.MultiplyPoint(preset.m_CameraLookPointOffset);

			// Position and look point are interpolated separately between the two waypoint frames,
			// and the rotation then faces the interpolated look point.
			transform.position = Vector3.Lerp(targetStart, targetEnd, fPercent);
			Vector3 lookTarget = Vector3.Lerp(lookStart, lookEnd, fPercent);
			transform.rotation = Quaternion.LookRotation((lookTarget - transform.position).normalized);
		}
	}
}
