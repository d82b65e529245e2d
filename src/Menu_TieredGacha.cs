using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tiered gacha (GSTieredGacha): its tiers (GSTieredGachaItems), each a number of draws from the
/// gacha box at its own price, an item or currency. A tier's entry ("Tier_&lt;tier ID&gt;") buys it
/// (BuyTieredGacha); the draws' gains show below.
/// </summary>
public class Menu_TieredGacha : GameMenu, IGameMenu
{
	[SerializeField]
	private Text m_TxtTitle;
	[SerializeField]
	private Text m_TxtDescription;
	[SerializeField]
	private Text m_TxtResult;
	[SerializeField]
	private ScrollBox m_TierList;
	[SerializeField]
	private GameObject m_TierSample;

	private GSTieredGacha m_Gacha;
	private List<GSTieredGachaItems> m_Tiers = new List<GSTieredGachaItems>();
	private bool m_WaitingOnPurchase = false;

	/// <summary>
	/// Opens the tiered gacha of the store item of that name.
	/// </summary>
	public void Init(string storeItemName)
	{
		GSStoreItems storeItem = GSStoreItems.data.Values.FirstOrDefault(item => item.name == storeItemName);
		m_Gacha = storeItem == null ? null : GSTieredGacha.ByStoreId(storeItem.ID);
		m_Tiers = m_Gacha == null ? new List<GSTieredGachaItems>() : (GSTieredGachaItems.ByEventId(m_Gacha.event_id) ?? new List<GSTieredGachaItems>());
		m_TxtTitle.text = m_Gacha == null ? string.Empty : LocUtil.Localize(m_Gacha.title);
		m_TxtDescription.text = m_Gacha == null ? string.Empty : LocUtil.Localize(m_Gacha.desc);
		m_TxtResult.text = string.Empty;
		ShowTiers();
	}

	public List<GSTieredGachaItems> GetTiers()
	{
		return new List<GSTieredGachaItems>(m_Tiers);
	}

	/// <summary>
	/// Buys the tier with that ID when its price is held; short of currency, the menu that sells
	/// more opens, and short of its item, the resupply for that item.
	/// </summary>
	public void BuyTier(string tierID)
	{
		GSTieredGachaItems tier = m_Tiers.FirstOrDefault(t => t.id == tierID);
		if (tier == null || m_WaitingOnPurchase)
		{
			return;
		}
		if (tier.GetOwnedAmount() < tier.GetAmountRequired())
		{
			if (tier.item_required_id <= 0)
			{
				BlitzHelper.currentUser.UserHasResources(tier.crown_cost > 0 ? LocalUser.UserResoureType.gold : LocalUser.UserResoureType.coins, tier.GetAmountRequired(), true);
			}
			else
			{
				VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) =>
				{
					menu.Setup(DB.ItemDB.GetItem(tier.item_required_id), menu_Shop.StoreCategory.currencies, tier.GetAmountRequired() - tier.GetOwnedAmount(), true, this, true, null);
				});
			}
			return;
		}
		m_WaitingOnPurchase = true;
		ServerManager.Instance.SendMSG_BuyTieredGacha(tier.id, response =>
		{
			m_WaitingOnPurchase = false;
			if (!response.success)
			{
				VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, menu => menu.Setup());
				return;
			}
			List<string> gains = new List<string>();
			foreach (ServerObjects.itemsAddedObj item in response.itemsAdded ?? new ServerObjects.itemsAddedObj[0])
			{
				GSItem data = DB.ItemDB.GetItem(item.itemID);
				gains.Add((data != null ? data.localizedDisplayName : item.itemID.ToString()) + " x" + item.quantity);
			}
			foreach (ServerObjects.currAddedObj cur in (response.curAdded ?? new ServerObjects.currAddedObj[0]).Where(c => c.amount > 0))
			{
				gains.Add((cur.currencyType == (int)LocalUser.CurrencyEnum.crowns ? I2.Loc.ScriptLocalization.TXT_UI_Shop_Crowns : I2.Loc.ScriptLocalization.TXT_UI_Shop_Coins) + " x" + cur.amount);
			}
			m_TxtResult.text = string.Join("\n", gains);
			VillageManager.Instance.UpdateReadout();
			ShowTiers();
		});
	}

	/// <summary>
	/// An item bought from the resupply counts at once in its tier's row.
	/// </summary>
	public override void UpdateAfterRessuply()
	{
		ShowTiers();
	}

	private void ShowTiers()
	{
		m_TierSample.SetActive(false);
		m_TierList.Clear();
		foreach (GSTieredGachaItems tier in m_Tiers)
		{
			string tierID = tier.id;
			GameObject entry = Instantiate(m_TierSample);
			entry.name = "Tier_" + tierID;
			entry.SetActive(true);
			entry.GetComponentInChildren<Text>().text = "x" + tier.quantity + "  " + tier.GetOwnedAmount() + "/" + tier.GetAmountRequired();
			entry.GetComponent<Button>().onClick.AddListener(() => BuyTier(tierID));
			m_TierList.AddItem(entry.GetComponent<RectTransform>());
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, true);
		}
	}
}
