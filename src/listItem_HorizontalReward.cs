using DB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward in a row of rewards: an icon with its quantity, and the chance to get it when the
/// reward is random (a negative chance hides it). Made from the prefab under Resources.
/// </summary>
public class listItem_HorizontalReward : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_HorizontalReward";

	[SerializeField] private SpriteSwapper m_Icon;
	[SerializeField] private Text m_QuantityText;
	[SerializeField] private Text m_ChanceText;

	private GSItem m_Item;

	public GSItem Item { get { return m_Item; } }

	public static listItem_HorizontalReward InstantiateAsItem(GSItem item, int quantity, int chance)
	{
		return InstantiateAsGeneric(item.img, quantity, item, chance);
	}

	/// <summary>
	/// The icon is the sprite named, not the item's own (currencies show their currency sprite).
	/// </summary>
	public static listItem_HorizontalReward InstantiateAsGeneric(string spriteName, int quantity, GSItem item, int chance)
	{
		listItem_HorizontalReward reward = Instantiate(Resources.Load<listItem_HorizontalReward>(PREFAB_PATH));
		reward.Setup(spriteName, quantity, item, chance);
		return reward;
	}

	/// <summary>
	/// The rewards an item gives, one entry each, quantity times, under the parent: a pack or a
	/// chest shows what it holds, any other item itself.
	/// </summary>
	public static void CreateRewardItems(GSItem item, int quantity, Transform parent)
	{
		foreach (CraftingDB.QuantityChanceItem reward in CraftingDB.FlattenItemQC(item.ID))
		{
			listItem_HorizontalReward listItem = InstantiateAsItem(reward.item, reward.minQuantity * quantity, -1);
			listItem.transform.SetParent(parent, false);
			listItem.transform.localScale = Vector3.one;
		}
	}

	private void Setup(string spriteName, int quantity, GSItem item, int chance)
	{
		m_Item = item;
		m_Icon.SetSprite(spriteName);
		m_QuantityText.text = "x" + quantity;
		m_ChanceText.gameObject.SetActive(chance >= 0);
		m_ChanceText.text = chance + "%";
	}
}
