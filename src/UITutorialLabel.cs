/*
 * Places a localized tutorial label at an anchor point, then a coroutine on the label runs its
 * delay, fade in, linger and fade out before destroying it. All timing uses real time, so a zero
 * Time.timeScale does not stall it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A line of tutorial text over the screen: placed by its label data, it waits, fades in, lingers,
/// fades out and goes away (game time unscaled).
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UITutorialLabel : MonoBehaviour
{
	[SerializeField] private Text m_Text;

	public static UITutorialLabel StartTutorialLabel(UITutorialLabel prefab, Transform parent, TutorialLabelData data)
	{
		UITutorialLabel label = Instantiate(prefab, parent, false);
		label.gameObject.SetActive(true);
		label.m_Text.text = LocUtil.Localize(data.text);
		RectTransform rectTransform = (RectTransform)label.transform;
		// Both anchors at one point pin the label there, so anchoredPosition is an offset from
		// that point.
		rectTransform.anchorMin = data.anchor;
		rectTransform.anchorMax = data.anchor;
		rectTransform.anchoredPosition = data.position;
		label.StartCoroutine(label.Show(data));
		return label;
	}

	private IEnumerator Show(TutorialLabelData data)
	{
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		// Hidden during the delay.
		canvasGroup.alpha = 0f;
		yield return new WaitForSecondsRealtime(data.delay);
		yield return Fade(canvasGroup, 0f, 1f, data.fadeIn);
		yield return new WaitForSecondsRealtime(data.linger);
		yield return Fade(canvasGroup, 1f, 0f, data.fadeOut);
		Destroy(gameObject);
	}

	private static IEnumerator Fade(CanvasGroup canvasGroup, float from, float to, float duration)
	{
		// A zero or negative duration skips the loop, and the line after it sets the final alpha
		// at once.
		for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
		{
			// For example, a 0.5 second fade from 0 to 1 gives alpha 0.5 at t = 0.25.
			canvasGroup.alpha = Mathf.Lerp(from, to, t / duration);
			yield return null;
		}
		canvasGroup.alpha = to;
	}
}
