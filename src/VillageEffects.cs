using UnityEngine;

/// <summary>
/// The village's UI effects: an effect made under a UI element at an offset, gone after its life.
/// The effects are placeholders named after their type, since nothing is drawn.
/// </summary>
public class VillageEffects : MonoBehaviour
{
	public enum EffectType
	{
		FX_Magic_YellowFlash_Small,
		FX_Magic_YellowFlash_Big,
	}

	private static VillageEffects s_Instance;

	public static VillageEffects Get()
	{
		if (s_Instance == null)
		{
			s_Instance = FindObjectOfType<VillageEffects>();
			if (s_Instance == null)
			{
				s_Instance = new GameObject("VillageEffects").AddComponent<VillageEffects>();
			}
		}
		return s_Instance;
	}

	public void InstantiateUIEffect(EffectType type, RectTransform parent, Vector3 offset, float lifetime)
	{
		GameObject effect = new GameObject(type.ToString());
		effect.AddComponent<RectTransform>();
		effect.transform.SetParent(parent, false);
		effect.transform.localPosition = offset;
		Destroy(effect, lifetime);
	}
}
