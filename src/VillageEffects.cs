using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The village's one-shot effects on the menus (a flash over a stat that went up): each effect is
/// made from its prefab, Resources/FX/&lt;effect type&gt;, under the UI element at an offset, and
/// removed after its lifetime.
/// </summary>
public class VillageEffects : Singleton<VillageEffects>
{
	public enum EffectType
	{
		FX_Magic_YellowFlash_Small,
	}

	private const string EFFECT_PREFAB_PATH = "FX/";

	private readonly Dictionary<EffectType, GameObject> m_Prefabs = new Dictionary<EffectType, GameObject>();

	public static VillageEffects Get()
	{
		return Instance;
	}

	public void InstantiateUIEffect(EffectType type, RectTransform parent, Vector3 offset, float lifetime)
	{
		GameObject prefab;
		if (!m_Prefabs.TryGetValue(type, out prefab))
		{
			prefab = Resources.Load<GameObject>(EFFECT_PREFAB_PATH + type);
			m_Prefabs[type] = prefab;
		}
		if (prefab == null)
		{
			return;
		}
		GameObject effect = Instantiate(prefab, parent, false);
		effect.transform.localPosition = offset;
		Destroy(effect, lifetime);
	}
}
