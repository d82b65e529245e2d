using System.Collections;
using UnityEngine;

/// <summary>
/// Takes the player (back) to the village: the loading screen comes up, and behind it the village
/// scene loads from its bundle (VillageManager.VILLAGE_SCENE_BUNDLE in the menus ABM; the scene
/// bears the bundle's name), in place of the battle or the start scene. IsDone once the scene has
/// loaded; the loading screen goes down when the village is ready.
/// </summary>
public class PostBattleClearManager : Singleton<PostBattleClearManager>
{
	private bool m_Done = true;

	public bool IsDone()
	{
		return m_Done;
	}

	public void EnterVillage()
	{
		m_Done = false;
		LoadingManager.Instance.ShowBigLoad(null, -1f, () => StartCoroutine(LoadVillage()), GameState.Village);
	}

	private IEnumerator LoadVillage()
	{
		Debug.Log("PostBattleClearManager: loading " + VillageManager.VILLAGE_SCENE_BUNDLE);
		yield return MenusABM.Get().LoadSceneAsync(VillageManager.VILLAGE_SCENE_BUNDLE, VillageManager.VILLAGE_SCENE_BUNDLE);
		m_Done = true;
		while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
		{
			yield return null;
		}
		LoadingManager.Instance.HideBigLoad();
	}

	public override void Reset()
	{
		m_Done = true;
		base.Reset();
	}
}
