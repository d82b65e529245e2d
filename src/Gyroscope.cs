/*
 * Spins this object about its up axis from horizontal mouse drags inside m_DraggableArea, then
 * lets it coast after release. Update runs a small state machine over m_Dragging, m_CoastingAway
 * and m_CoastingHome. A press inside the area starts a drag, and each held frame calls UpdateDrag,
 * which adds the swept angle to m_Angle. On release, that frame's angular velocity becomes a
 * capped coast toward a destination angle. Every frame the final rotation is rebuilt from the
 * rotation captured in Start composed with m_Angle.
 */
using UnityEngine;

public class Gyroscope : MonoBehaviour {
	private static readonly float BENCHMARK_ANGULAR_VELOCITY = 360.0f;
	private static readonly AnimationCurve COAST_AWAY_CURVE = new AnimationCurve(new Keyframe(0, 0, 0, 1.75f), new Keyframe(1, 1, 0, 0));
	private static readonly AnimationCurve COAST_HOME_CURVE = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));

	private static readonly float MAX_COAST_DURATION = 1.5f;

	//REFERENCES
	public RectTransform m_DraggableArea;

	//TRACKERS
	//IDLE
	private Quaternion m_OriginRotation = Quaternion.identity;

	//DRAG
	private float m_PreviousTouchXPosition = 0.0f;

	//COAST
	private float m_Angle = 0.0f;
	private float m_SourceAngle = 0.0f;
	private float m_DestinationAngle = 0.0f;
	private float m_CoastDuration = 0.0f;
	private float m_Timer = 0.0f;

	//STATES
	private bool m_Dragging = false;
	private bool m_CoastingAway = false;
	private bool m_CoastingHome = false;


	void Start() {
		m_OriginRotation = transform.rotation;
	}

	void Update() {
		if(m_DraggableArea == null) return;

		Rect rect = Core.Util.ScreenRectForRectTransform(m_DraggableArea, null);

		// Flick Starts Coasting Away
		if(Input.GetMouseButtonUp(0) && m_Dragging) {
			m_Timer = 0.0f;
			m_Dragging = false;

			float coastAngle = UpdateDrag();
			// Caps the flick speed at 540 degrees per second (360 × 1.5), keeping its sign.
			coastAngle = Mathf.Sign(coastAngle) * Mathf.Min(Mathf.Abs(coastAngle), BENCHMARK_ANGULAR_VELOCITY * MAX_COAST_DURATION);
			m_CoastingAway = true;
			m_CoastingHome = false;
			// Duration scales with speed. At 180 deg/s the coast lasts 0.5 s, and at the 540 cap
			// it lasts 1.5 s.
			m_CoastDuration = Mathf.Abs(coastAngle / BENCHMARK_ANGULAR_VELOCITY);
			m_SourceAngle = m_Angle;
			// Travel is speed times duration: 180 deg/s gives 90 degrees, and the 540 cap gives
			// 810.
			m_DestinationAngle = m_Angle + (coastAngle*m_CoastDuration);
		}
		// Drag Begins
		else if(Input.GetMouseButtonDown(0) && rect.Contains(Input.mousePosition)) {
			m_Dragging = true;
			m_CoastingAway = false;
			m_CoastingHome = false;
			m_PreviousTouchXPosition = Input.mousePosition.x;
		}
		//More Dragging
		else if(Input.GetMouseButton(0) && m_Dragging) {
			UpdateDrag();
			m_PreviousTouchXPosition = Input.mousePosition.x;
		}
		//Coasting
		else if(m_CoastingAway) {
			UpdateCoastAway();
		}

		else if(m_CoastingHome) {
			UpdateCoastHome();
		}

		WrapAngle();
		transform.rotation = m_OriginRotation * Quaternion.AngleAxis(m_Angle % 360, Vector3.up);
	}

	private void WrapAngle() {
		m_Angle = Core.Util.Mod(m_Angle, Mathf.Sign(m_Angle) * 360);
	}
	
	private float UpdateDrag() {
		Rect rect = Core.Util.ScreenRectForRectTransform(m_DraggableArea, null);
		float xDragPosition = Input.mousePosition.x - rect.center.x;
		float previousXDragPosition = m_PreviousTouchXPosition - rect.center.x;
		float width = rect.width;
		float halfWidth = width / 2.0f;

		//Geometry Stuff
		float angle = 0.0f;
		// The part of a drag lying beyond the area's half-width adds 180 degrees per half-width.
		// For example, with halfWidth 100, moving from x 150 to x 250 gives a difference of 100
		// and so 180 degrees. Both points then map to (1,0) below, so nothing more is added.
		if(Mathf.Abs(previousXDragPosition) > halfWidth || Mathf.Abs(xDragPosition) > halfWidth) {
			float maxX = Mathf.Max(Mathf.Abs(previousXDragPosition), halfWidth);
			float minX = Mathf.Max(Mathf.Abs(xDragPosition), halfWidth);
			float difference = Mathf.Abs(minX - maxX);
			angle += (difference / halfWidth) * 180.0f;
		}
		//Circle formula is x^2 + y^2 = r^2.  We want the y coordinate for our mouse position.
		Vector2 v1 = new Vector2(previousXDragPosition, 0.0f);
		// Each x is treated as a point on a circle of radius halfWidth. The Max with 0 keeps Sqrt
		// from receiving a negative once x passes the edge.
		v1.y = Mathf.Sqrt(Mathf.Max(Mathf.Pow(halfWidth, 2) - Mathf.Pow(v1.x, 2), 0));
		v1.Normalize();
		Vector2 v2 = new Vector2(xDragPosition, 0.0f);
		v2.y = Mathf.Sqrt(Mathf.Max(Mathf.Pow(halfWidth, 2) - Mathf.Pow(v2.x, 2), 0));
		v2.Normalize();
		float dot = Vector2.Dot(v1, v2);
		//Clamping the dot gave me bad issues
		if(Mathf.Abs(dot) < 1) {
			angle += (Mathf.Acos(dot) * Mathf.Rad2Deg);
		}
		// Moving the pointer right makes this negative, so dragging right decreases m_Angle.
		float direction = Mathf.Sign(previousXDragPosition - xDragPosition);
		angle *= direction;
		
		m_Angle = m_Angle + angle;
		// Degrees per second for this frame. The release branch uses it as the flick speed.
		float angularVelocity = angle / Time.deltaTime;
		return angularVelocity;
	}

	private void UpdateCoastAway() {
		m_Timer += Time.deltaTime;

		// A near-zero duration snaps straight to the destination instead of dividing by it.
		if(m_CoastDuration > Core.Util.EPSILON) {
			// The curve's starting slope of 1.75 and flat end make the coast leave fast and ease
			// to a stop.
			m_Angle = Mathf.LerpUnclamped(m_SourceAngle, m_DestinationAngle, COAST_AWAY_CURVE.Evaluate(Mathf.Clamp01(m_Timer / m_CoastDuration)));
		}
		else {
			m_Angle = m_DestinationAngle;
		}

		// The Clamp01 above puts the final frame exactly on the destination before this state
		// ends.
		if(m_Timer > m_CoastDuration) {
			m_Timer = 0.0f;
			m_CoastingAway = false;
		}
	}

	private void UpdateCoastHome() {
		m_Timer += Time.deltaTime;

		// COAST_HOME_CURVE has flat tangents at both ends, so it eases in and out.
		m_Angle = Mathf.LerpUnclamped(m_SourceAngle, m_DestinationAngle, COAST_HOME_CURVE.Evaluate(Mathf.Clamp01(m_Timer / m_CoastDuration)));

		if(m_Timer > m_CoastDuration) {
			m_Timer = 0.0f;
			m_CoastingAway = false;
			m_CoastingHome = false;
		}
	}
}
