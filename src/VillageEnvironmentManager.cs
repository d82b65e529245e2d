using UnityEngine;

/// <summary>
/// Sits on the village model (VillageModelAssetHandler looks it up on the model it makes); it holds
/// the model's scenery, which nothing here draws.
/// </summary>
public class VillageEnvironmentManager : MonoBehaviour
{
}
