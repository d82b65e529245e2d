using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progression event's tracker shown after a summon or a battle reward: the event's personal
/// progress, shown after a delay that matches what is on screen (a skipped summon shows it sooner,
/// hero pieces later). Hidden, it stays active at zero scale, so a delayed show can wait on it.
/// </summary>
public class submenu_SummonerProgressionTracker : MonoBehaviour
{
	public enum DelayDuration
	{
		Immediate,
		skip,
		normal,
		duplicate,
	}

	[SerializeField]
	private Text m_TxtEventName;
	[SerializeField]
	private Text m_TxtProgress;
	[SerializeField]
	private Image m_ProgressFill;

	private ProgressionEvent m_Event;
	private Coroutine m_Showing;

	public void Initialize(ProgressionEvent progressionEvent)
	{
		m_Event = progressionEvent;
		if (m_Event == null)
		{
			return;
		}
		m_TxtEventName.text = LocUtil.Localize(m_Event.Title);
		int max = Mathf.Max(1, m_Event.personalMaxProgress);
		m_TxtProgress.text = m_Event.personalProgress + "/" + m_Event.personalMaxProgress;
		m_ProgressFill.fillAmount = Mathf.Clamp01((float)m_Event.personalProgress / max);
	}

	public void Show(bool show, DelayDuration delay)
	{
		if (m_Showing != null)
		{
			StopCoroutine(m_Showing);
			m_Showing = null;
		}
		if (!show)
		{
			HideImmediate();
			return;
		}
		gameObject.SetActive(true);
		if (delay == DelayDuration.Immediate)
		{
			transform.localScale = Vector3.one;
			return;
		}
		m_Showing = StartCoroutine(ShowAfter(Seconds(delay)));
	}

	public void Hide()
	{
		Show(false, DelayDuration.Immediate);
	}

	public void HideImmediate()
	{
		transform.localScale = Vector3.zero;
	}

	public bool IsShown()
	{
		return gameObject.activeInHierarchy && transform.localScale != Vector3.zero;
	}

	private static float Seconds(DelayDuration delay)
	{
		switch (delay)
		{
			case DelayDuration.skip: return 0.5f;
			case DelayDuration.normal: return 1.5f;
			case DelayDuration.duplicate: return 2.5f;
		}
		return 0f;
	}

	private IEnumerator ShowAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		transform.localScale = Vector3.one;
		m_Showing = null;
	}
}
