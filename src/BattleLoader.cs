using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

/// <summary>
/// The battle scene's start: the game is in battle from here; it loads what BattleInitData's battle
/// needs, the map's environment (BattleInitData.map.assetName) and the units' models (CharLoader), then
/// hands them to the scene's BattleManager (StartInitialization), which runs the battle. Leaving the
/// scene leaves the battle state and its speed.
/// </summary>
public class BattleLoader : MonoBehaviour
{
	private IEnumerator Start()
	{
		GameStateManager.SetGameState(GameState.Battle);

		List<Character> units = new List<Character>(BattleInitData.heroes.Where(unit => unit != null));
		units.AddRange(BattleInitData.enemies.Where(wave => wave != null).SelectMany(wave => wave).Where(unit => unit != null));
		CharLoader charLoader = new CharLoader(units);

		GameObject map = null;
		string mapAsset = BattleInitData.map != null ? BattleInitData.map.assetName : null;
		if (!Str.IsEmpty(mapAsset) && DMBundleUtil.IsInitialized() && DMBundleUtil.AssetExists(mapAsset))
		{
			if (!DMBundleUtil.IsAssetsBundleLoaded(mapAsset))
			{
				DMBundleUtil.LoadBundleForAsset(mapAsset);
			}
			while (!DMBundleUtil.IsAssetsBundleLoaded(mapAsset))
			{
				yield return null;
			}
			map = DMBundleUtil.LoadAsset<GameObject>(mapAsset);
		}

		while (!charLoader.IsDone())
		{
			yield return null;
		}

		BattleManager.Instance().StartInitialization(map, charLoader);
	}

	private void OnDestroy()
	{
		if (GameStateManager.GetGameState() == GameState.Battle)
		{
			GameStateManager.Reset();
		}
		Core.TimeScaleManager.SetBaseTimeScale(1f);
	}
}
