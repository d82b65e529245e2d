using UnityEngine;

namespace Core
{
	/// <summary>
	/// Measures the frame rate for the debug transcript (DMDebugFPSCounter): the time counted, the
	/// shortest (m_High, the best rate) and longest (m_Low, the worst rate) frame, and the time
	/// spent above 5, 10, 15 and 30 frames a second. A subclass resets the figures where it starts
	/// a new record; they start at 0.1 s and 0.01 s (10 and 100 frames a second).
	/// </summary>
	public class DebugFPSCounter : MonoBehaviour
	{
		protected float m_TimeSinceStart;
		protected float m_High = 0.1f;
		protected float m_Low = 0.01f;
		protected float m_TimeSpentAbove5FPS;
		protected float m_TimeSpentAbove10FPS;
		protected float m_TimeSpentAbove15FPS;
		protected float m_TimeSpentAbove30FPS;

		protected virtual void Update()
		{
			float frame = UnityEngine.Time.unscaledDeltaTime;
			if (frame <= 0f)
			{
				return;
			}
			m_TimeSinceStart += frame;
			m_High = Mathf.Min(m_High, frame);
			m_Low = Mathf.Max(m_Low, frame);
			if (frame < 1f / 5f) m_TimeSpentAbove5FPS += frame;
			if (frame < 1f / 10f) m_TimeSpentAbove10FPS += frame;
			if (frame < 1f / 15f) m_TimeSpentAbove15FPS += frame;
			if (frame < 1f / 30f) m_TimeSpentAbove30FPS += frame;
		}
	}
}
