using System.Collections;
using UnityEngine;

public partial class VillageManager
{
	/// <summary>
	/// The village model: its environment and the camera that looks at it.
	/// </summary>
	public VillageModelAssetHandler m_assetHandler;

	/// <summary>
	/// Turns on the village model's camera, once the model is in place.
	/// </summary>
	public void EnableVillageCamera()
	{
		if (m_assetHandler.m_VillageCamera != null)
		{
			m_assetHandler.m_VillageCamera.enabled = true;
		}
	}

	/// <summary>
	/// The village model from the environments' bundles, made by the asset handler, in the village's
	/// light, the player's heroes idling in it; a village entered before the bundles are known has none.
	/// </summary>
	private IEnumerator LoadVillageModel()
	{
		string asset = VillageModelAssetHandler.villageModelAssetName;
		if (!DMBundleUtil.IsInitialized() || !DMBundleUtil.AssetExists(asset))
		{
			yield break;
		}
		Core.BundleAssetHandle<GameObject> model = DMBundleUtil.LoadAssetAsync<GameObject>(asset);
		yield return model;
		m_assetHandler.InstantiateAssets(model.asset);
		m_assetHandler.SetSceneLightMapsToVillage();
		m_assetHandler.m_EnvironmentManager.SpawnIdleCharacters();
	}
}
