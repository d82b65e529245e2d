using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A possible reward of a reward tooltip (RewardTooltip): the item's icon and the quantity it may
/// give, "x3" or "x1-5". Made from the prefab under Resources.
/// </summary>
public class listItem_PvpMainHorizontalReward : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_PvpMainHorizontalReward";

	[SerializeField] private SpriteSwapper m_Icon;
	[SerializeField] private Text m_QuantityText;

	private GSItem m_Item;

	public GSItem Item
	{
		get { return m_Item; }
	}

	public static listItem_PvpMainHorizontalReward InstantiateAsQCItem(GSItem item, int minQuantity, int maxQuantity)
	{
		listItem_PvpMainHorizontalReward reward = Instantiate(Resources.Load<listItem_PvpMainHorizontalReward>(PREFAB_PATH));
		reward.m_Item = item;
		reward.m_Icon.SetSprite(item.img);
		reward.m_QuantityText.text = "x" + minQuantity + (maxQuantity > minQuantity ? "-" + maxQuantity : string.Empty);
		return reward;
	}
}
