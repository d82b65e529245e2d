using UnityEngine;

/// <summary>
/// What submenu_GauntletInfo's prefab holds that the game's code does not make (the prefab files are
/// not here): its reward rows, children Reward&lt;n&gt;, the second half in the lower row.
/// </summary>
public partial class submenu_GauntletInfo
{
	private const int REWARD_ROWS = 8;

	private void Awake()
	{
		if (m_GauntletRewards.Length > 0)
		{
			return;
		}
		m_GauntletRewards = new listItem_GauntletRewardInfo[REWARD_ROWS];
		for (int i = 0; i < REWARD_ROWS; i++)
		{
			GameObject row = new GameObject("Reward" + i);
			row.transform.SetParent(i < REWARD_ROWS / 2 ? transform : m_GauntletRewardsLowerRow.transform, false);
			m_GauntletRewards[i] = row.AddComponent<listItem_GauntletRewardInfo>();
		}
	}
}
