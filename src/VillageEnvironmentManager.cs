using System.Linq;
using UnityEngine;

/// <summary>
/// Sits on the village model (VillageModelAssetHandler looks it up on the model it makes); it holds
/// the model's scenery, which nothing here draws, and the places where the player's heroes idle
/// (the model's IdleCharacterManager puts them there).
/// </summary>
public class VillageEnvironmentManager : MonoBehaviour
{
	/// <summary>
	/// The places where heroes idle, one a village slot (GSCharacter's villageSlot1-3 count from 1).
	/// </summary>
	public Transform[] m_IdleCharacterLocators = new Transform[3];

	/// <summary>
	/// Once the model is in place, the player's heroes go to their places in it.
	/// </summary>
	public void SpawnIdleCharacters()
	{
		IdleCharacterManager idleCharacters = GetComponent<IdleCharacterManager>();
		idleCharacters.m_CharacterLocators = m_IdleCharacterLocators;
		idleCharacters.SpawnIdleCharacters(Enumerable.Range(0, m_IdleCharacterLocators.Length).ToList());
	}
}
