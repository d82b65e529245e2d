using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the portrait's prefab holds (the prefab files are not here): its images, label and plus
/// sign, made when the portrait wakes without them, as a portrait nested deep in a menu does.
/// </summary>
public partial class SimpleCharacterPortrait
{
	private void Awake()
	{
		m_CharacterImage = m_CharacterImage ?? Part<SpriteSwapper>("m_CharacterImage");
		m_RarityImage = m_RarityImage ?? Part<SpriteSwapper>("m_RarityImage");
		m_AffinityImage = m_AffinityImage ?? Part<SpriteSwapper>("m_AffinityImage");
		m_LabelText = m_LabelText ?? Part<Text>("m_LabelText");
		m_iconPlus = m_iconPlus ?? Part<Image>("m_iconPlus");
	}

	private T Part<T>(string partName) where T : Component
	{
		GameObject part = new GameObject(partName);
		part.transform.SetParent(transform, false);
		return part.AddComponent<T>();
	}
}
