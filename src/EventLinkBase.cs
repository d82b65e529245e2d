using UnityEngine;

/// <summary>
/// An object of an event menu that shows one linked event of type T (IEventLink): EventMenu.Setup
/// hands it each linked event of that type, and its Update calls UpdateLinkObject every frame.
/// </summary>
public abstract class EventLinkBase<T> : MonoBehaviour, IEventLink where T : class, ISchedulable
{
	protected T m_Event;

	public System.Type eventType
	{
		get { return typeof(T); }
	}

	public void SetupLinkObject(ISchedulable sched)
	{
		m_Event = sched as T;
		if (m_Event != null)
		{
			OnSetup();
		}
	}

	/// <summary>
	/// Nothing runs until an event of type T has been set up.
	/// </summary>
	public void UpdateLinkObject()
	{
		if (m_Event != null)
		{
			OnUpdate();
		}
	}

	protected virtual void OnSetup()
	{
	}

	protected virtual void OnUpdate()
	{
	}
}
