namespace UI
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Plays a colour change on a UI graphic: its colour follows the gradient over m_Duration
	/// seconds (looping when asked), and ends on the gradient's last colour.
	/// </summary>
	public class UIColorAnimationHandler : UIBaseAnimationHandler
	{
		[SerializeField] private Graphic m_Target;
		[SerializeField] private Gradient m_Gradient = new Gradient();
		[SerializeField] private float m_Duration = 0.5f;
		[SerializeField] private bool m_Loop = false;

		public override bool IsContentLooped()
		{
			return m_Loop;
		}

		public override float GetContentDuration()
		{
			return m_Loop ? float.PositiveInfinity : m_Duration;
		}

		protected override void StartAnimation()
		{
			SetColor(0f);
		}

		protected override void OnAnimationUpdate()
		{
			if (m_Duration > 0f)
			{
				SetColor(m_Loop ? Mathf.Repeat(GetTime() / m_Duration, 1f) : Mathf.Clamp01(GetTime() / m_Duration));
			}
		}

		protected override void OnAnimationEnd(bool interrupted)
		{
			if (!interrupted)
			{
				SetColor(1f);
			}
		}

		private void SetColor(float time)
		{
			if (m_Target != null)
			{
				m_Target.color = m_Gradient.Evaluate(time);
			}
		}
	}
}
