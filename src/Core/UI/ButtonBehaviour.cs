using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Core.UI
{
	/// <summary>
	/// A button that also tells a press held for holdTime seconds (onHold) from a tap (onClick); a
	/// press that became a hold is not also a click.
	/// </summary>
	public class ButtonBehaviour : Button
	{
		[SerializeField]
		private float m_HoldTime = 0.5f;

		public UnityEvent onHold = new UnityEvent();

		private bool m_Pressed;
		private bool m_Held;
		private float m_PressedTime;

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			m_Pressed = true;
			m_Held = false;
			m_PressedTime = 0f;
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);
			m_Pressed = false;
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (m_Held)
			{
				m_Held = false;
				return;
			}
			base.OnPointerClick(eventData);
		}

		private void Update()
		{
			if (!m_Pressed || m_Held || !interactable)
			{
				return;
			}
			m_PressedTime += UnityEngine.Time.unscaledDeltaTime;
			if (m_PressedTime >= m_HoldTime)
			{
				m_Held = true;
				onHold.Invoke();
			}
		}
	}
}
