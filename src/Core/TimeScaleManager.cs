using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Owns Time.timeScale: a base scale (the battle speed setting) times the scale of every running
	/// time event (slow motion effects), or 0 while paused. Time events that affect audio also make
	/// up the audio time scale. The component sits in the scenes where the game can be paused
	/// (the battle); Get gives it, or null where there is none.
	/// </summary>
	public class TimeScaleManager : MonoBehaviour
	{
		public const int INVALID_HANDLE = -1;

		private class TimeEvent
		{
			public float scale;
			public bool affectAudio;
		}

		private static TimeScaleManager s_Instance;
		private static float s_BaseTimeScale = 1f;
		private static bool s_Paused;
		private static int s_NextHandle;
		private static readonly Dictionary<int, TimeEvent> s_Events = new Dictionary<int, TimeEvent>();

		public static TimeScaleManager Get()
		{
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<TimeScaleManager>();
			}
			return s_Instance;
		}

		public static void SetBaseTimeScale(float timeScale)
		{
			s_BaseTimeScale = timeScale;
			Apply();
		}

		public static float GetBaseTimeScale()
		{
			return s_BaseTimeScale;
		}

		/// <summary>
		/// The base scale times the scales of the events that affect audio; pausing leaves it as is.
		/// </summary>
		public static float GetAudioTimeScale()
		{
			float scale = s_BaseTimeScale;
			foreach (TimeEvent timeEvent in s_Events.Values)
			{
				if (timeEvent.affectAudio)
				{
					scale *= timeEvent.scale;
				}
			}
			return scale;
		}

		/// <summary>
		/// Starts a time event at the given scale; the handle updates and ends it.
		/// </summary>
		public static int StartTimeEvent(float timeScale, bool affectAudio)
		{
			int handle = s_NextHandle++;
			s_Events[handle] = new TimeEvent { scale = timeScale, affectAudio = affectAudio };
			Apply();
			return handle;
		}

		public static void UpdateTimeEvent(int handle, float timeScale, bool affectAudio)
		{
			TimeEvent timeEvent;
			if (s_Events.TryGetValue(handle, out timeEvent))
			{
				timeEvent.scale = timeScale;
				timeEvent.affectAudio = affectAudio;
				Apply();
			}
		}

		/// <summary>
		/// Ends the event; an invalid or ended handle does nothing.
		/// </summary>
		public static void EndTimeEvent(int handle)
		{
			if (s_Events.Remove(handle))
			{
				Apply();
			}
		}

		public void Pause()
		{
			s_Paused = true;
			Apply();
		}

		public void UnPause()
		{
			s_Paused = false;
			Apply();
		}

		/// <summary>
		/// The real time the last frame took, or 0 while paused; time events do not change it.
		/// </summary>
		public float RealDeltaTime()
		{
			return s_Paused ? 0f : UnityEngine.Time.unscaledDeltaTime;
		}

		private static void Apply()
		{
			float scale = s_BaseTimeScale;
			foreach (TimeEvent timeEvent in s_Events.Values)
			{
				scale *= timeEvent.scale;
			}
			UnityEngine.Time.timeScale = s_Paused ? 0f : scale;
		}

		/// <summary>
		/// Leaving the scene ends its pause and its time events, so they do not outlive it.
		/// </summary>
		private void OnDestroy()
		{
			if (s_Instance == this)
			{
				s_Instance = null;
			}
			s_Paused = false;
			s_Events.Clear();
			Apply();
		}
	}
}
