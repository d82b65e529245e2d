namespace UI
{
	using UnityEngine;

	/// <summary>
	/// Plays one piece of UI animation content (a spine animation, a custom curve...) on request or
	/// when enabled: the content is validated (its duration read), started, updated each frame, and
	/// ended when its duration has passed (never, when looped), or interrupted by a new play, Stop
	/// or disabling.
	/// </summary>
	public abstract class UIBaseAnimationHandler : MonoBehaviour
	{
		[SerializeField] private bool m_PlayOnEnable = false;

		private bool m_IsPlaying = false;
		private float m_Time = 0f;

		public bool IsPlaying()
		{
			return m_IsPlaying;
		}

		public void PlayAnimation()
		{
			StopAnimation();
			OnContentValidation();
			m_Time = 0f;
			m_IsPlaying = true;
			StartAnimation();
		}

		public void StopAnimation()
		{
			if (!m_IsPlaying)
			{
				return;
			}
			m_IsPlaying = false;
			OnAnimationEnd(true);
		}

		public virtual bool IsContentLooped()
		{
			return false;
		}

		public virtual float GetContentDuration()
		{
			return 0f;
		}

		/// <summary>
		/// Seconds since the content started.
		/// </summary>
		protected float GetTime()
		{
			return m_Time;
		}

		/// <summary>
		/// The name of the content played, for what reports on it.
		/// </summary>
		protected virtual string GetContentName()
		{
			return string.Empty;
		}

		protected virtual void StartAnimation()
		{
		}

		protected virtual void OnAnimationUpdate()
		{
		}

		protected virtual void OnAnimationEnd(bool interrupted)
		{
		}

		protected virtual void OnContentValidation()
		{
		}

		protected virtual void OnEnable()
		{
			if (m_PlayOnEnable)
			{
				PlayAnimation();
			}
		}

		protected virtual void OnDisable()
		{
			StopAnimation();
		}

		protected virtual void Update()
		{
			if (!m_IsPlaying)
			{
				return;
			}
			m_Time += Time.deltaTime;
			OnAnimationUpdate();
			if (!IsContentLooped() && m_Time >= GetContentDuration())
			{
				m_IsPlaying = false;
				OnAnimationEnd(false);
			}
		}
	}
}
