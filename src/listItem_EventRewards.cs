/*
 * Builds one row of an event reward table: the rank range label, the background and player
 * highlight, an optional rank banner, and reward icons. Instantiate loads the prefab from
 * Resources and runs Setup on it. The reward item's category decides how its contents are expanded
 * into icons. Character and default items are capped at four icons and multipurpose items at
 * three.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class listItem_EventRewards : MonoBehaviour {
	[SerializeField][FormerlySerializedAs("txtRankRange")] private Text m_TextRankRange = null;
	[SerializeField][FormerlySerializedAs("horizontalRewardsParent")] private Transform m_HorizontalRewardsParent = null;
	[SerializeField][FormerlySerializedAs("playerBG")] private GameObject m_PlayerBG = null;
	[SerializeField][FormerlySerializedAs("imgBG")] private SpriteSwapper m_ImgBG = null;
	[SerializeField] private SpriteSwapper m_RankBG;
	[SerializeField] private string[] m_Banners;

	public static listItem_EventRewards Instantiate(int minRank, int maxRank, GSLeaderboardEventReward reward, bool isPlayersRank, bool lightenBG) {
		listItem_EventRewards instance = Instantiate(Resources.Load<listItem_EventRewards>(ResourcePaths.LISTITEM_EVENTREWARD_RESOURCES_PATH));
		instance.Setup(minRank, maxRank, reward, isPlayersRank, lightenBG);
		return instance;
	}

	public void Setup(int minRank, int maxRank, GSLeaderboardEventReward reward, bool isPlayersRank, bool lightenBG) {
		//set the rank range
		if (minRank == maxRank) {
			m_TextRankRange.text = minRank.ToString();
		}
		else if (maxRank < 1000) {
			m_TextRankRange.text = minRank + "-" + maxRank;
		}
		else {
			//wrap the text over 2 lines
			m_TextRankRange.text = minRank +  "-\n" + maxRank;
		}

		m_PlayerBG.SetActive(isPlayersRank);
		// With lightenBG true the dark sprite gets a white tint; with it false the light sprite is
		// tinted with the blue hex colour.
		m_ImgBG.SetSprite("Bg_RoundedPanel_" + (lightenBG ? "Dark" : "Light"));
		m_ImgBG.myImg.color = !lightenBG ? ColorConstants.FromHex("#5D79B7FF") : Color.white;

		if (m_RankBG != null) {
			// A banner is shown only when one exists for maxRank: maxRank 3 uses m_Banners[2], and
			// with three banners any larger maxRank hides it.
			if (m_Banners.Length >= maxRank) {
				m_RankBG.gameObject.SetActive(true);
				m_RankBG.SetSprite(m_Banners[maxRank - 1]);
			}
			else {
				m_RankBG.gameObject.SetActive(false);
			}
		}

		int added_flattened_items = 0; //we can only show up to 4 items, so count 'em

		GSItem item = GSStaticData<GSItem>.ByID(reward.itemID.ToString());

		// The item is looked up by the reward's item ID; its category picks which flatten helper
		// expands it.
		switch (item.category) {
		case 2: //character
			foreach (CraftingDB.QuantityChanceItem iter in CraftingDB.FlattenItemQC(item.ID)) {
				if (added_flattened_items >= 4) {
					break;
				}
				// Each icon shows the minimum quantity of its entry.
				int q = iter.minQuantity;
				listItem_HorizontalReward hlistItem = listItem_HorizontalReward.InstantiateAsItem(iter.item, q, -1);
				hlistItem.transform.SetParent(m_HorizontalRewardsParent, false);
				hlistItem.GetComponent<RectTransform>().localScale = Vector3.one;
				hlistItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				added_flattened_items++;
			}
			break;
		case 26: //mp
			//guaranteed items
			List<CraftingDB.QuantityChanceItem> guarantee_items = CraftingDB.FlattenMultipurposeQC(item.name_id);
			foreach (CraftingDB.QuantityChanceItem iter in guarantee_items) {
				if (added_flattened_items >= 3) {
					break;
				}
				int q = iter.minQuantity;
				listItem_HorizontalReward hlistItem;
				if (iter.currencyType != LocalUser.CurrencyEnum.none) {
					hlistItem = listItem_HorizontalReward.InstantiateAsGeneric(ItemDB.CurrencySpritePath(iter.currencyType), q, iter.item, -1);
				}
				else {
					hlistItem = listItem_HorizontalReward.InstantiateAsItem(iter.item, q, -1);
				}
				hlistItem.transform.SetParent(m_HorizontalRewardsParent, false);
				hlistItem.GetComponent<RectTransform>().localScale = Vector3.one;
				hlistItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				added_flattened_items++;
			}
			break;
		default:
			// Entries with a null item or a quantity of 0 are skipped but still count toward the
			// limit of four.
			foreach (CraftingDB.QuantityChanceItem iter in CraftingDB.FlattenItemQC(reward.itemID)) {
				if (added_flattened_items >= 4) {
					break;
				}
				int q = iter.minQuantity;
				GSItem i = iter.item;
				if (i != null && q > 0) {
					listItem_HorizontalReward hlistItem = listItem_HorizontalReward.InstantiateAsItem(i, q, -1);
					hlistItem.transform.SetParent(m_HorizontalRewardsParent, false);
					hlistItem.transform.localScale = Vector3.one;
					hlistItem.transform.rotation = Quaternion.identity;
				}
				added_flattened_items++;
			}
			break;
		}
	}
}
