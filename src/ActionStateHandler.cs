using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows a unit's animator and its actions: a timer for each animator state the unit enters and
/// for each event of an action (its start, a projectile, a hit), with how long it has run
/// (GetActiveTimers, for the debug overlay). The unit's sounds can be switched off (idle models).
/// The static calls find the handler of the unit a controller moves.
/// </summary>
public class ActionStateHandler : MonoBehaviour
{
	public enum ActionEvents
	{
		StartActionEvent,
		ProjectileEvent,
		HitEvent,
	}

	public class StateEventTimer
	{
		public int m_NameHash;
		public string m_Name;
		/// <summary>
		/// Seconds since the state or event began.
		/// </summary>
		public float m_Time;
		/// <summary>
		/// For a state: how far its animation has played, in seconds, and its length.
		/// </summary>
		public float m_AnimationTime;
		public float m_AnimationLength;
	}

	/// <summary>
	/// An event's timer is dropped this long after it fired.
	/// </summary>
	public static readonly float EVENT_TIMER_LIFETIME = 2.0f;

	private Animator m_Animator;
	private bool m_SoundsEnabled = true;
	private StateEventTimer m_StateTimer;
	private readonly List<StateEventTimer> m_EventTimers = new List<StateEventTimer>();
	private string m_ActionName;

	public bool soundsEnabled
	{
		get { return m_SoundsEnabled; }
	}

	/// <summary>
	/// The action the unit is performing, or null.
	/// </summary>
	public string currentActionName
	{
		get { return m_ActionName; }
	}

	public static void StartingAction(GameObject character, List<GameObject> targets)
	{
		ActionStateHandler handler = Find(character);
		if (handler != null)
		{
			handler.m_ActionName = string.Empty;
		}
	}

	public static void ActionEvent(GameObject character, GameObject target, string actionName, ActionEvents actionEvent)
	{
		ActionStateHandler handler = Find(character);
		if (handler == null)
		{
			return;
		}
		handler.m_ActionName = actionName;
		string name = actionName + " " + actionEvent;
		handler.m_EventTimers.Add(new StateEventTimer { m_Name = name, m_NameHash = Animator.StringToHash(name) });
	}

	public static void EndingAction(GameObject character)
	{
		ActionStateHandler handler = Find(character);
		if (handler != null)
		{
			handler.m_ActionName = null;
		}
	}

	public void SetAnimator(Animator animator)
	{
		m_Animator = animator;
		m_StateTimer = null;
	}

	public void SetSoundsEnabled(bool enabled)
	{
		m_SoundsEnabled = enabled;
	}

	public List<StateEventTimer> GetActiveTimers()
	{
		List<StateEventTimer> timers = new List<StateEventTimer>(m_EventTimers);
		if (m_StateTimer != null)
		{
			timers.Insert(0, m_StateTimer);
		}
		return timers;
	}

	private void Awake()
	{
		if (m_Animator == null)
		{
			m_Animator = GetComponentInChildren<Animator>();
		}
	}

	private void Update()
	{
		float delta = Time.deltaTime;
		for (int i = m_EventTimers.Count - 1; i >= 0; i--)
		{
			m_EventTimers[i].m_Time += delta;
			if (m_EventTimers[i].m_Time > EVENT_TIMER_LIFETIME)
			{
				m_EventTimers.RemoveAt(i);
			}
		}

		if (m_Animator == null || !m_Animator.isActiveAndEnabled)
		{
			return;
		}
		AnimatorStateInfo state = m_Animator.GetCurrentAnimatorStateInfo(0);
		if (m_StateTimer == null || m_StateTimer.m_NameHash != state.shortNameHash)
		{
			m_StateTimer = new StateEventTimer { m_NameHash = state.shortNameHash, m_Name = state.shortNameHash.ToString() };
		}
		else
		{
			m_StateTimer.m_Time += delta;
		}
		m_StateTimer.m_AnimationLength = state.length;
		m_StateTimer.m_AnimationTime = state.normalizedTime * state.length;
	}

	private static ActionStateHandler Find(GameObject character)
	{
		return character != null ? character.GetComponentInChildren<ActionStateHandler>() : null;
	}
}
