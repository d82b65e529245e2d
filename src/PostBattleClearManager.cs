using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Takes the player (back) to the village: the loading screen comes up, and behind it the village
/// scene loads from its bundle (VillageManager.VILLAGE_SCENE_BUNDLE in the menus ABM; the scene
/// bears the bundle's name), in place of the battle or the start scene. IsDone once the scene has
/// loaded; the loading screen goes down when the village is ready. Back from a story battle left
/// by another way than the village button (BattleInitData.returnToVillageHome), the map opens at
/// the battle's location, or at a battle's hero picker (the end screen's Next and Replay). A battle
/// tester's battle fought with no player logged in (from the dev start screen) goes back to the tester
/// instead, as the village needs a player.
/// </summary>
public class PostBattleClearManager : Singleton<PostBattleClearManager>
{
	private bool m_Done = true;
	private int m_PickerBattleID;

	public bool IsDone()
	{
		return m_Done;
	}

	public void EnterVillage()
	{
		EnterVillage(0);
	}

	/// <summary>
	/// Into the village, then to pickerBattleID's hero picker on the map.
	/// </summary>
	public void EnterVillage(int pickerBattleID)
	{
		m_PickerBattleID = pickerBattleID;
		m_Done = false;
		LoadingManager.Instance.ShowBigLoad(null, -1f, () => StartCoroutine(LoadVillage()), GameState.Village);
	}

	private IEnumerator LoadVillage()
	{
		if (BattleInitData.isBattleTest && BlitzHelper.currentUser == null)
		{
			m_Done = true;
			SceneManager.LoadScene("BattleTester");
			yield break;
		}
		Debug.Log("PostBattleClearManager: loading " + VillageManager.VILLAGE_SCENE_BUNDLE);
		yield return MenusABM.Get().LoadSceneAsync(VillageManager.VILLAGE_SCENE_BUNDLE, VillageManager.VILLAGE_SCENE_BUNDLE);
		m_Done = true;
		while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
		{
			yield return null;
		}
		LoadingManager.Instance.HideBigLoad();
		if (BattleInitData.returnToVillageHome || BattleInitData.GetBattleID() <= 0 || BattleInitData.gameMode != GameMode.Story || BattleInitData.isBattleTest)
		{
			yield break;
		}
		BattleInitData.returnToVillageHome = true;
		VillageManager.Instance.ButtonMap();
		menu_Map map;
		while ((map = VillageManager.TryGetMenu<menu_Map>()) == null || !map.m_CarouselReady)
		{
			yield return null;
		}
		if (map.TutorialSelectBattle(m_PickerBattleID > 0 ? m_PickerBattleID : BattleInitData.GetBattleID()) && m_PickerBattleID > 0)
		{
			map.ButtonFight();
		}
	}

	public override void Reset()
	{
		m_Done = true;
		base.Reset();
	}
}
