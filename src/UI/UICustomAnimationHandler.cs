namespace UI
{
	using UnityEngine;

	/// <summary>
	/// Plays a UICustomAnimation asset on a target: each frame the handler animates the target's
	/// values at the normalized time (0 to 1, wrapping when the animation loops), and lands on 1
	/// at the end.
	/// </summary>
	public abstract class UICustomAnimationHandler<TAnimation, TTarget> : UIBaseAnimationHandler
		where TAnimation : UICustomAnimation
		where TTarget : Object
	{
		[SerializeField] protected TAnimation m_Animation;
		[SerializeField] protected TTarget m_Target;

		public override bool IsContentLooped()
		{
			return m_Animation != null && m_Animation.m_Loop;
		}

		public override float GetContentDuration()
		{
			if (IsContentLooped())
			{
				return float.PositiveInfinity;
			}
			return m_Animation != null ? m_Animation.m_Duration : 0f;
		}

		protected override string GetContentName()
		{
			return m_Animation != null ? m_Animation.name : string.Empty;
		}

		protected override void StartAnimation()
		{
			Animate(0f);
		}

		protected override void OnAnimationUpdate()
		{
			if (m_Animation == null || m_Animation.m_Duration <= 0f)
			{
				return;
			}
			float delta = GetTime() / m_Animation.m_Duration;
			Animate(IsContentLooped() ? Mathf.Repeat(delta, 1f) : Mathf.Clamp01(delta));
		}

		protected override void OnAnimationEnd(bool interrupted)
		{
			if (!interrupted)
			{
				Animate(1f);
			}
		}

		/// <summary>
		/// Animate the targets values by the input delta, a [0,1] normalized time.
		/// </summary>
		protected abstract void AnimateValues(float delta);

		private void Animate(float delta)
		{
			if (m_Animation != null && m_Target != null)
			{
				AnimateValues(delta);
			}
		}
	}
}
