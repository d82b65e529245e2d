using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fades one material of a renderer: after the delay its colour goes to the start colour over
/// duration 1, then to the end colour over duration 2 (game time). A FadeTarget names the
/// material; the FadeBehaviour of the renderer's object or of a parent (the character) runs the
/// fades it is given, and one is added to the renderer's object when there is none.
/// While fading, the material may use the fade shader; the end colour stays, or the material gets
/// its own colour and shader back.
/// </summary>
public class FadeBehaviour : MonoBehaviour
{
	public static readonly string DEFAULT_FADE_SHADER = "Custom/FadeTint";

	[Serializable]
	public class FadeDetails
	{
		[SerializeField] private Color m_StartColor = Color.white;
		[SerializeField] private Color m_EndColor = Color.white;
		[SerializeField] private float m_Delay = 0f;
		[SerializeField] private float m_Duration1 = 0f;
		[SerializeField] private float m_Duration2 = 0f;

		public UnityEvent onComplete = new UnityEvent();

		public FadeDetails()
		{
		}

		public FadeDetails(Color startColor, Color endColor, float delay, float duration1, float duration2)
		{
			m_StartColor = startColor;
			m_EndColor = endColor;
			m_Delay = delay;
			m_Duration1 = duration1;
			m_Duration2 = duration2;
		}

		/// <summary>
		/// The colours of other with new timings.
		/// </summary>
		public FadeDetails(FadeDetails other, float delay, float duration1, float duration2)
			: this(other.m_StartColor, other.m_EndColor, delay, duration1, duration2)
		{
		}

		public Color GetStartColor() { return m_StartColor; }
		public Color GetEndColor() { return m_EndColor; }
		public float GetDelay() { return m_Delay; }
		public float GetDuration1() { return m_Duration1; }
		public float GetDuration2() { return m_Duration2; }
	}

	[Serializable]
	public class FadeTarget
	{
		[SerializeField] private Renderer m_Renderer;
		[SerializeField] private int m_MaterialIndex = -1;
		[SerializeField] private string m_FadeShader;

		private Color m_OriginalColor;
		private Shader m_OriginalShader;
		private bool m_HasOriginal = false;
		private FadeBehaviour m_FadeBehaviour;

		public FadeTarget()
		{
		}

		public FadeTarget(Renderer renderer, int materialIndex, string fadeShader)
		{
			m_Renderer = renderer;
			m_MaterialIndex = materialIndex;
			m_FadeShader = fadeShader;
		}

		/// <summary>
		/// The material faded, or null when the renderer has none at that index.
		/// </summary>
		public Material GetMaterial()
		{
			if (m_Renderer == null || m_MaterialIndex < 0 || m_MaterialIndex >= m_Renderer.materials.Length)
			{
				return null;
			}
			return m_Renderer.materials[m_MaterialIndex];
		}

		public FadeBehaviour GetFadeBehaviour()
		{
			if (m_FadeBehaviour == null && m_Renderer != null)
			{
				m_FadeBehaviour = m_Renderer.GetComponentInParent<FadeBehaviour>();
				if (m_FadeBehaviour == null)
				{
					m_FadeBehaviour = m_Renderer.gameObject.AddComponent<FadeBehaviour>();
				}
			}
			return m_FadeBehaviour;
		}

		public bool IsFading()
		{
			return m_FadeBehaviour != null && m_FadeBehaviour.IsFading(this);
		}

		/// <summary>
		/// The way back: from the details' end colour to the material's own colour, over the same
		/// timings taken in the other order.
		/// </summary>
		public FadeDetails InstantiateReverseFade(FadeDetails details)
		{
			Material material = GetMaterial();
			Color original = m_HasOriginal ? m_OriginalColor : (material != null ? material.color : details.GetStartColor());
			return new FadeDetails(details.GetEndColor(), original, details.GetDelay(), details.GetDuration2(), details.GetDuration1());
		}

		public void StartFade(FadeDetails details)
		{
			StartFade(details, true, true);
		}

		public void StartFade(FadeDetails details, bool useFadeShader, bool keepEndColor)
		{
			Material material = GetMaterial();
			if (material == null)
			{
				return;
			}
			if (!m_HasOriginal)
			{
				m_OriginalColor = material.color;
				m_OriginalShader = material.shader;
				m_HasOriginal = true;
			}
			if (useFadeShader && !string.IsNullOrEmpty(m_FadeShader))
			{
				material.shader = Shader.Find(m_FadeShader);
			}
			GetFadeBehaviour().Run(this, details, keepEndColor);
		}

		internal void End(bool keepEndColor)
		{
			Material material = GetMaterial();
			if (!keepEndColor && material != null && m_HasOriginal)
			{
				material.color = m_OriginalColor;
				material.shader = m_OriginalShader;
				m_HasOriginal = false;
			}
		}
	}

	private class Fade
	{
		public FadeTarget m_Target;
		public FadeDetails m_Details;
		public bool m_KeepEndColor;
		public Color m_FromColor;
		public float m_Timer;
	}

	private readonly System.Collections.Generic.List<Fade> m_Fades = new System.Collections.Generic.List<Fade>();

	/// <summary>
	/// A new fade of a target replaces the one it was running.
	/// </summary>
	private void Run(FadeTarget target, FadeDetails details, bool keepEndColor)
	{
		m_Fades.RemoveAll(fade => fade.m_Target == target);
		m_Fades.Add(new Fade() { m_Target = target, m_Details = details, m_KeepEndColor = keepEndColor, m_FromColor = target.GetMaterial().color });
	}

	private bool IsFading(FadeTarget target)
	{
		return m_Fades.Exists(fade => fade.m_Target == target);
	}

	private void Update()
	{
		foreach (Fade fade in m_Fades.ToArray())
		{
			Material material = fade.m_Target.GetMaterial();
			if (material == null)
			{
				m_Fades.Remove(fade);
				continue;
			}
			fade.m_Timer += Time.deltaTime;
			FadeDetails details = fade.m_Details;
			float t = fade.m_Timer - details.GetDelay();
			if (t < 0f)
			{
				continue;
			}
			if (t < details.GetDuration1())
			{
				material.color = Color.Lerp(fade.m_FromColor, details.GetStartColor(), t / details.GetDuration1());
				continue;
			}
			t -= details.GetDuration1();
			if (t < details.GetDuration2())
			{
				material.color = Color.Lerp(details.GetStartColor(), details.GetEndColor(), t / details.GetDuration2());
				continue;
			}
			material.color = details.GetEndColor();
			m_Fades.Remove(fade);
			fade.m_Target.End(fade.m_KeepEndColor);
			details.onComplete.Invoke();
		}
	}
}
