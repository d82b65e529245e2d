using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The intro tutorial's story screen, on the tutorial canvas: a "prefab screen" step shows the
/// story prefab it names (an asset of the downloaded bundles, DMBundleUtil) at its scale, animated
/// at its time scale, with the step's texts (localization terms) one under the other.
/// UnloadTextures takes the prefab down and frees what it held.
/// </summary>
public class TutorialPrefabScreen : MonoBehaviour
{
	/// <summary>
	/// Where the story prefab goes.
	/// </summary>
	public RectTransform prefabParent;
	public Text storyText;

	private GameObject m_Story;

	public void Setup(string prefabName, float scale, List<string> texts, float timescale)
	{
		UnloadTextures();
		GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(prefabName);
		if (prefab == null)
		{
			Debug.LogError("TutorialPrefabScreen: no story prefab " + prefabName);
		}
		else
		{
			m_Story = Instantiate(prefab, prefabParent, false);
			m_Story.transform.localScale = Vector3.one * (scale > 0f ? scale : 1f);
			foreach (Animator animator in m_Story.GetComponentsInChildren<Animator>())
			{
				animator.speed = timescale;
			}
		}
		List<string> lines = new List<string>();
		foreach (string term in texts ?? new List<string>())
		{
			lines.Add(LocUtil.Localize(term));
		}
		storyText.text = string.Join("\n", lines);
	}

	public void UnloadTextures()
	{
		if (m_Story != null)
		{
			Destroy(m_Story);
			m_Story = null;
		}
		storyText.text = string.Empty;
		Resources.UnloadUnusedAssets();
	}
}
