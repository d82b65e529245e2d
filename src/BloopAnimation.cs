using UnityEngine;

/// <summary>
/// A short pop each time the object is shown: the scale swells by m_Scale and settles back over
/// m_Duration seconds of unscaled time. StopBlooping ends it at the rest scale, so another scale
/// animation (a zoop, a button press) can take over.
/// </summary>
[DisallowMultipleComponent]
public class BloopAnimation : MonoBehaviour
{
	public float m_Duration = 0.2f;
	public float m_Scale = 1.1f;

	private bool m_IsBlooping = false;
	private float m_Timer = 0f;
	private Vector3 m_LocalScale = Vector3.one;

	public static void StopBlooping(GameObject gameObject)
	{
		if (gameObject == null)
		{
			return;
		}

		BloopAnimation bloop = gameObject.GetComponent<BloopAnimation>();

		if (bloop == null)
		{
			return;
		}

		bloop.EndCurrentBloop();
	}

	private void OnEnable()
	{
		m_LocalScale = transform.localScale;
		m_Timer = 0f;
		m_IsBlooping = true;
	}

	private void Update()
	{
		if (!m_IsBlooping)
		{
			return;
		}

		m_Timer += Time.unscaledDeltaTime;
		float t = Mathf.Clamp01(m_Timer / m_Duration);
		transform.localScale = m_LocalScale * Mathf.Lerp(1f, m_Scale, Mathf.Sin(t * Mathf.PI));

		if (m_Timer >= m_Duration)
		{
			EndCurrentBloop();
		}
	}

	private void OnDisable()
	{
		EndCurrentBloop();
	}

	private void EndCurrentBloop()
	{
		if (!m_IsBlooping)
		{
			return;
		}

		m_IsBlooping = false;
		transform.localScale = m_LocalScale;
	}
}
