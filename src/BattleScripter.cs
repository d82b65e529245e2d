/*
 * Holds a static scripted-battle flag, a serializable record of one skill use (caster and target
 * side and index, skill index, delay before use), animator hashes for two select-state names
 * computed once with StringToHash, and a fallback wait time of 2.0.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleScripter : MonoBehaviour
{
	public static bool s_ScriptedBattle = false;

	[System.Serializable]
	public class SkillUse
	{
		public bool m_IsCasterPlayer = false;
		public int m_CasterIndex = 0;
		public bool m_IsTargetPlayer = false;
		public int m_TargetIndex = 0;
		public int m_SkillIndex = 0;
		public float m_PreUseDelay = 0.0f;
	}

	private static readonly List<int> HASHED_SELECT_STATE_NAMES = new List<int>() { Animator.StringToHash("Select_Loop"), Animator.StringToHash("idle2") };

	private static readonly float FAIL_SAFE_SELECT_WAIT_TIME = 2.0f;
}
