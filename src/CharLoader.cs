using System.Collections.Generic;
using System.Linq;
using Core;

/// <summary>
/// Loads the model bundles of a battle's units (each unit's resourceName, through DMBundleUtil) so the
/// battle can make them (CharSetup); a unit that joins later (a draft dungeon's replacement) is loaded
/// on its own, and a unit that leaves is let go. A model the bundles do not list is not waited for:
/// its unit is made without one.
/// </summary>
public class CharLoader
{
	private readonly Dictionary<int, string> m_Models = new Dictionary<int, string>();

	public CharLoader(IEnumerable<Character> characters)
	{
		foreach (Character character in characters)
		{
			DownloadSingleCharacter(character);
		}
	}

	/// <summary>
	/// Whether every model asked for is loaded.
	/// </summary>
	public bool IsDone()
	{
		return m_Models.Values.All(DMBundleUtil.IsAssetsBundleLoaded);
	}

	public void DownloadSingleCharacter(Character character)
	{
		if (character == null || Str.IsEmpty(character.resourceName) || !DMBundleUtil.IsInitialized() || !DMBundleUtil.AssetExists(character.resourceName))
		{
			return;
		}
		m_Models[character.unitID] = character.resourceName;
		if (!DMBundleUtil.IsAssetsBundleLoaded(character.resourceName))
		{
			DMBundleUtil.LoadBundleForAsset(character.resourceName);
		}
	}

	public void Unload(BattleCharacter battleCharacter)
	{
		if (battleCharacter != null && battleCharacter.character != null)
		{
			m_Models.Remove(battleCharacter.character.unitID);
		}
	}
}
