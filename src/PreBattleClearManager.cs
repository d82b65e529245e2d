using System.Collections;
using UnityEngine;

/// <summary>
/// Takes the player into the battle that BattleInitData describes: the loading screen comes up
/// (with the battle's art), and behind it the battle scene loads from its bundle
/// (BattleManager.BATTLE_SCENE_BUNDLE in the menus ABM; the scene bears the bundle's name), in place
/// of the village. IsDone once the scene has loaded; the battle takes the loading screen down when
/// it is ready.
/// </summary>
public class PreBattleClearManager : Singleton<PreBattleClearManager>
{
	private bool m_Done = true;

	public bool IsDone()
	{
		return m_Done;
	}

	public void EnterBattle()
	{
		m_Done = false;
		LoadingManager.Instance.ShowBigLoad(null, -1f, () => StartCoroutine(LoadBattle()), GameState.Battle);
	}

	private IEnumerator LoadBattle()
	{
		Debug.Log("PreBattleClearManager: loading " + BattleManager.BATTLE_SCENE_BUNDLE);
		yield return MenusABM.Get().LoadSceneAsync(BattleManager.BATTLE_SCENE_BUNDLE, BattleManager.BATTLE_SCENE_BUNDLE);
		m_Done = true;
	}

	public override void Reset()
	{
		m_Done = true;
		base.Reset();
	}
}
