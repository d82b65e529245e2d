using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The guild gifts the player holds (LocalUser's guild gifts, which getGuildItem brought), one row
/// (listItem_GuildGifts) each, the highest GSGuildGifts priority first; gifts shown without their
/// giver share one row that claims them together. A row's claim redeems it (redeemGuildItem) and
/// tells this menu, which drops the row and updates the gifts alert.
/// </summary>
public class menu_GuildGifts : GameMenu, IGameMenu
{
	private static readonly int GIFTS_ALERT_ID = 19;

	public Transform m_GiftList;
	public GameObject m_GiftItem;
	public GameObject m_NoGifts;

	private readonly List<listItem_GuildGifts> m_Items = new List<listItem_GuildGifts>();

	public void Init()
	{
		m_GiftItem.SetActive(false);
		foreach (listItem_GuildGifts item in m_Items)
		{
			Destroy(item.gameObject);
		}
		m_Items.Clear();

		List<GuildGift> gifts = BlitzHelper.currentUser.GetGuildGifts();
		foreach (GuildGift gift in gifts.OrderByDescending(g => GSGuildGifts.ByNameId(g.giftId) != null ? GSGuildGifts.ByNameId(g.giftId).priority : 0))
		{
			GSGuildGifts gsGift = GSGuildGifts.ByNameId(gift.giftId);
			if (gsGift == null)
			{
				Debug.LogError("menu_GuildGifts: no GSGuildGifts " + gift.giftId);
				continue;
			}
			listItem_GuildGifts sameGift = gsGift.show_giver ? null : m_Items.FirstOrDefault(item => item.GiftID == gsGift.name_id);
			if (sameGift != null)
			{
				sameGift.IncrementCounter();
				continue;
			}

			GameObject row = Instantiate(m_GiftItem, m_GiftList, false);
			row.name = "Gift_" + gift.guildGiftId;
			row.SetActive(true);
			listItem_GuildGifts listItem = row.GetComponent<listItem_GuildGifts>();
			listItem.Init(gift, this, gsGift);
			m_Items.Add(listItem);
		}
		ShowCount();
	}

	public void GiftRedeemed(listItem_GuildGifts item, bool claimedTogether)
	{
		m_Items.Remove(item);
		Destroy(item.gameObject);
		ShowCount();
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(false, false, true, true);
	}

	private void ShowCount()
	{
		m_NoGifts.SetActive(m_Items.Count == 0);
		AlertManager.Unnotify(GIFTS_ALERT_ID, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
		if (BlitzHelper.currentUser.GuildGiftsCount() > 0)
		{
			AlertManager.Notify(GIFTS_ALERT_ID, BlitzHelper.currentUser.GuildGiftsCount(), AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
		}
	}
}
