using Core;
using UnityEngine;

/// <summary>
/// Makes the battle unit of a hero or an enemy: its model (the hero's resourceName from the character
/// bundles, or a bare object without them) with what a unit in battle carries: an animated body, the
/// BattleChar behaviour, the death effects, the action state handler and the BattleCharacter itself,
/// set up for its team with its skills and its AI.
/// </summary>
public class CharSetup
{
	public BattleCharacter CreateBattleCharacter(Character character, bool isHeroTeam, int teamIndex)
	{
		GameObject model = null;
		if (!Str.IsEmpty(character.resourceName) && CharABM.Exists() && DMBundleUtil.IsInitialized())
		{
			model = DMBundleUtil.LoadAsset<GameObject>(character.resourceName);
		}

		GameObject unit = model != null ? Object.Instantiate(model) : new GameObject();
		// The unit stays inactive until it is put together, so its behaviours wake up complete.
		unit.SetActive(false);
		unit.name = "char " + character.id;

		// The animated body sits under the unit, with its death effects: a fallen unit's body is
		// hidden while the unit itself stays in the battle (a revive can still reach it).
		Animator[] animators = unit.GetComponentsInChildren<Animator>(true);
		GameObject body;
		if (animators.Length == 0)
		{
			body = new GameObject("Model");
			body.transform.SetParent(unit.transform, false);
			body.AddComponent<Animator>();
		}
		else
		{
			body = animators[0].gameObject;
		}
		if (unit.GetComponentsInChildren<DeathEffects2>(true).Length == 0)
		{
			body.AddComponent<DeathEffects2>();
		}
		// The body's collider (the prefab's), which taps and speech bubbles measure.
		AddIfMissing<CapsuleCollider>(unit);
		AddIfMissing<BattleChar>(unit);
		AddIfMissing<ActionStateHandler>(unit);

		BattleCharacter battleCharacter = unit.GetComponent<BattleCharacter>();
		if (battleCharacter == null)
		{
			battleCharacter = unit.AddComponent<BattleCharacter>();
		}
		battleCharacter.character = character;
		battleCharacter.teamIndex = teamIndex;
		battleCharacter.cpuController = new CPUController(battleCharacter);

		unit.SetActive(true);
		battleCharacter.init(isHeroTeam);
		return battleCharacter;
	}

	// On the unit itself, where the battle looks for them.
	private static void AddIfMissing<T>(GameObject unit) where T : Component
	{
		if (unit.GetComponent<T>() == null)
		{
			unit.AddComponent<T>();
		}
	}
}
