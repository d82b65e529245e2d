using UnityEngine;

/// <summary>
/// Small tweens that sit on an object and play on request.
/// </summary>
public static class Tweening
{
	/// <summary>
	/// Draws the eye to its object: PlayForward swells the scale from m_From to m_To over
	/// m_Duration (unscaled time) and back, again and again; Stop ends it at m_From.
	/// </summary>
	public class ScaleTween : MonoBehaviour
	{
		public Vector3 m_From = Vector3.one;
		public Vector3 m_To = new Vector3(1.1f, 1.1f, 1f);
		public float m_Duration = 0.5f;

		private bool m_Playing = false;
		private float m_Timer = 0f;

		public void PlayForward()
		{
			m_Playing = true;
			m_Timer = 0f;
		}

		public void Stop()
		{
			m_Playing = false;
			transform.localScale = m_From;
		}

		private void Update()
		{
			if (!m_Playing)
			{
				return;
			}
			m_Timer += Time.unscaledDeltaTime;
			float t = Mathf.PingPong(m_Timer / m_Duration, 1f);
			transform.localScale = Vector3.Lerp(m_From, m_To, t);
		}
	}
}
