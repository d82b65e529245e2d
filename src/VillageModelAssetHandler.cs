/*
 * Instantiates the village prefab, finds its environment manager and camera, and snapshots the
 * scene's lightmaps so SetSceneLightMapsToVillage can restore them later.
 */
using UnityEngine;
using System;

public class VillageModelAssetHandler : MonoBehaviour
{
	public const string villageModelAssetName = "Village03_Main";

	public VillageEnvironmentManager m_EnvironmentManager;

	[System.NonSerialized]
	public Camera m_VillageCamera;

	[System.NonSerialized]
	public GameObject m_VillageModel;

	private LightmapData[] m_LightmapsVillage;
	private LightmapData[] m_LightmapsInterior;
	private bool m_StartedLoading = false;

	//Initialization
	public void InstantiateAssets(GameObject villagePrefab)
	{
		// A null prefab leaves every field unset.
		if(villagePrefab == null)
		{
			return;
		}

		m_VillageModel = GameObject.Instantiate(villagePrefab) as GameObject;
		m_VillageModel.name = "VillageModel";

		m_EnvironmentManager = m_VillageModel.GetComponent<VillageEnvironmentManager>();

        // A missing manager is only logged; setup continues with a null reference.
        if(m_EnvironmentManager == null)
		{
            Debug.LogError("The village model doesn't have a VillageEnvironmentManager on it.");
		}

		// Setup the original village map lighting values
		m_LightmapsVillage = new LightmapData[LightmapSettings.lightmaps.Length];
		// Each entry is a new LightmapData holding the current texture references, not copies of
		// the textures.
		for(int i = 0; i < m_LightmapsVillage.Length; i++)
		{
			m_LightmapsVillage[i] = new LightmapData();
			m_LightmapsVillage[i].lightmapDir = LightmapSettings.lightmaps[i].lightmapDir;
			m_LightmapsVillage[i].lightmapColor = LightmapSettings.lightmaps[i].lightmapColor;
		}

		// Get the camera component
		m_VillageCamera = m_VillageModel.GetComponentInChildren<Camera>();
	}

	private void ShaderFix(GameObject parentObj)
	{
	}

	/// <summary>
	/// Needs InstantiateAssets to have run first, since that fills the snapshot assigned here.
	/// </summary>
	public void SetSceneLightMapsToVillage()
	{
		LightmapSettings.lightmaps = m_LightmapsVillage;
		LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
	}
}
