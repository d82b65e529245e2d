/*
 * Places the player's own units as idle models on village locators. SpawnIdleCharacters walks the
 * requested locator indices, picks an unused unit that prefers each spot, and loads its model
 * under the locator. Each loaded model is tracked and has its sounds switched off. A static
 * instance, set in Awake and cleared in OnDestroy, gives other code access, and OnDestroy also
 * destroys every tracked model.
 */
using System.Collections.Generic;
using UnityEngine;

public class IdleCharacterManager : MonoBehaviour
{
    public Transform[] m_CharacterLocators = new Transform[0];

    private static IdleCharacterManager s_Singleton = null;
    private List<GameObject> m_IdleCharacters = new List<GameObject>();

    /// <summary>
    /// Returns null before Awake runs and after the instance is destroyed.
    /// </summary>
    public static IdleCharacterManager Get()
    {
        return s_Singleton;
    }

    public void SpawnIdleCharacters(List<int> availableLocatorIndices)
    {
        List<int> availableCharacters = new List<int>(BlitzHelper.currentUser.units.Keys);

        foreach (int index in availableLocatorIndices)
        {
            // Inactive locators are skipped and never get a unit.
            if (!m_CharacterLocators[index].gameObject.activeSelf)
            {
                continue;
            }

            Character characterToSpawn = FindCharacterForLocator(availableCharacters, index);

            if (characterToSpawn != null)
            {
                // Removing the chosen unit stops one unit from filling two locators in the same
                // call.
                availableCharacters.Remove(characterToSpawn.unitID);
                SpawnCharacter(characterToSpawn, index);
            }
        }
    }

	private void Awake()
	{
		s_Singleton = this;
	}

	private void OnDestroy()
	{
		s_Singleton = null;

        foreach (GameObject go in m_IdleCharacters)
        {
            if (go != null)
            {
                Destroy(go);
            }
        }

        m_IdleCharacters.Clear();
	}

    /// <summary>
    /// Slot values are 1-based, so locator 0 matches slot value 1. A match on villageSlot1 beats
    /// any match on slot 2, which beats slot 3. Within the winning tier the pick is random. Returns
    /// null when no unit matches.
    /// </summary>
    private Character FindCharacterForLocator(List<int> availableCharacters, int locatorIndex)
    {
        List<Character> list1 = new List<Character>();
        List<Character> list2 = new List<Character>();
        List<Character> list3 = new List<Character>();

        foreach (int characterId in availableCharacters)
        {
            if (BlitzHelper.currentUser.units[characterId].villageSlot1 == (locatorIndex + 1))
            {
                list1.Add(BlitzHelper.currentUser.units[characterId]);
            }

            if (BlitzHelper.currentUser.units[characterId].villageSlot2 == (locatorIndex + 1))
            {
                list2.Add(BlitzHelper.currentUser.units[characterId]);
            }

            if (BlitzHelper.currentUser.units[characterId].villageSlot3 == (locatorIndex + 1))
            {
                list3.Add(BlitzHelper.currentUser.units[characterId]);
            }
        }

        if (list1.Count > 0)
        {
            return list1[Random.Range(0, list1.Count)];
        }
        else if (list2.Count > 0)
        {
            return list2[Random.Range(0, list2.Count)];
        }
        else if (list3.Count > 0)
        {
            return list3[Random.Range(0, list3.Count)];
        }

        return null;
    }

    private void SpawnCharacter(Character characterToSpawn, int locatorIndex)
    {
        MenuModelLoader.Load3DModel(characterToSpawn.classID, m_CharacterLocators[locatorIndex], Vector3.zero, Quaternion.identity, 0.8f, VillageManager.Instance.m_assetHandler.m_VillageCamera, gameObject, 
            (GameObject idleCharacter) => { OnCharacterSpawned(idleCharacter); }, true);
    }

    private void OnCharacterSpawned(GameObject characterObject)
    {
        m_IdleCharacters.Add(characterObject);

        ActionStateHandler actionStateHandler = characterObject.GetComponentInChildren<ActionStateHandler>();
        if (actionStateHandler)
        {
            actionStateHandler.SetSoundsEnabled(false);
        }
    }
}
