using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What RewardSequencePVP2's prefab holds that the game's code does not make (the prefab files are
/// not here): the three reward slots' icon and texts (Unity keeps a serialized struct's parts, which
/// blank placeholders leave empty), children RewardSlot&lt;n&gt;.
/// </summary>
public partial class RewardSequencePVP2
{
	private void Awake()
	{
		m_RewardSlot1 = FilledSlot(m_RewardSlot1, "RewardSlot1");
		m_RewardSlot2 = FilledSlot(m_RewardSlot2, "RewardSlot2");
		m_RewardSlot3 = FilledSlot(m_RewardSlot3, "RewardSlot3");
	}

	private RewardSlot FilledSlot(RewardSlot slot, string name)
	{
		if (slot.m_RewardImage != null)
		{
			return slot;
		}
		Transform parent = new GameObject(name).transform;
		parent.SetParent(transform, false);
		slot.m_RewardImage = Part<SpriteSwapper>(parent, "m_RewardImage");
		slot.m_QuantityText = Part<Text>(parent, "m_QuantityText");
		slot.m_RewardText = Part<Text>(parent, "m_RewardText");
		return slot;
	}

	private static T Part<T>(Transform parent, string name) where T : Component
	{
		GameObject part = new GameObject(name);
		part.transform.SetParent(parent, false);
		return part.AddComponent<T>();
	}
}
