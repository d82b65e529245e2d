using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A season reward of submenu_PvpSeasonRewards: the ranks that earn it ("1", "2-10", "11+"; none
/// for the row that covers every other ranked player) and the item's icon and name.
/// </summary>
public class listItem_PvpSeasonReward : MonoBehaviour
{
	[SerializeField] private Text m_RankText;
	[SerializeField] private Text m_ItemNameText;
	[SerializeField] private SpriteSwapper m_ItemImage;

	public void Setup(GSBigTournamentWeekReward reward)
	{
		if (reward.rankMin <= 0)
		{
			m_RankText.text = string.Empty;
		}
		else if (reward.rankMax == reward.rankMin)
		{
			m_RankText.text = reward.rankMin.ToString();
		}
		else
		{
			m_RankText.text = reward.rankMin + (reward.rankMax > reward.rankMin ? "-" + reward.rankMax : "+");
		}
		GSItem item = DB.ItemDB.GetItem(reward.itemID);
		if (item != null)
		{
			m_ItemNameText.text = item.localizedDisplayName;
			m_ItemImage.SetSprite(item.img);
		}
	}
}
