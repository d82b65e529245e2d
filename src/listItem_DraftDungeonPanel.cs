using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A floor of the week on the draft dungeon's map (menu_DraftDungeon): its name and number, the places
/// where players stand (the start, one anchor a battle, the end), its reward chest (claimed or not),
/// and the tooltips of its enemies and its reward.
/// </summary>
public class listItem_DraftDungeonPanel : MonoBehaviour
{
	public Text m_FloorNameText;
	public Text m_FloorNumberText;

	public RectTransform m_PlayerStartAnchor;
	/// <summary>
	/// Where a player stands who has won that many battles on the floor.
	/// </summary>
	public RectTransform[] m_PlayerPanelAnchors = new RectTransform[DraftDungeonManager.MAX_BATTLES_PER_FLOOR];
	public RectTransform m_PlayerEndAnchor;

	public Image m_RewardIcon;
	public Image m_ClaimedIcon;

	public toolTip_DDFloorEnemies m_EnemiesToolTip;
	public toolTip_DDFloorRewards m_RewardsToolTip;

	private GSDraftDungeonFloor m_Floor;
	private int m_FloorIndex;

	/// <summary>
	/// A floor before the run's current one is claimed unless its reward still waits.
	/// </summary>
	public void Initialize(GSDraftDungeonFloor floor, int floorIndex)
	{
		m_Floor = floor;
		m_FloorIndex = floorIndex;

		LocUtil.LocalizeAndAssignText(m_FloorNameText, floor.floorName);
		LocUtil.AssignText(m_FloorNumberText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_FloorNumber, GameUtil.FormatNumber(floorIndex + 1)));

		DraftDungeonManager manager = DraftDungeonManager.Instance;
		bool claimed = floorIndex < manager.GetFloorIndex() && floorIndex != manager.GetFloorRewardsIndex();
		m_ClaimedIcon.gameObject.SetActive(claimed);
	}

	public void ButtonEnemies()
	{
		m_EnemiesToolTip.Initialize(m_FloorIndex, m_Floor);
	}

	public void ButtonRewards()
	{
		int tier = DraftDungeonManager.Instance.GetPvPTier();
		GSDraftDungeonReward reward = GSStaticData<GSDraftDungeonReward>.data.Values.FirstOrDefault(r => r.pvpTier == tier && r.floorNumber == m_FloorIndex + 1);
		m_RewardsToolTip.Initialize(m_RewardIcon.rectTransform, reward);
	}
}
