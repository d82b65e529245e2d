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
}
