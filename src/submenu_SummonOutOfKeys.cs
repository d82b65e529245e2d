using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The summoner's panel for a key the player has none of: the key, and when it can be bought, a
/// button that opens the resupply menu for one (Menu_Resupply crafts it); the free daily key shows
/// when the next one comes instead.
/// </summary>
public class submenu_SummonOutOfKeys : MonoBehaviour
{
	[SerializeField]
	private SpriteSwapper m_KeyImage;
	[SerializeField]
	private Text m_TxtKeyName;
	[SerializeField]
	private Text m_TxtMessage;
	[SerializeField]
	private Button m_ButtonBuy;
	[SerializeField]
	private Button m_ButtonClose;

	private GSItem m_Key;

	private void Awake()
	{
		m_ButtonBuy.onClick.AddListener(ButtonBuy);
		m_ButtonClose.onClick.AddListener(ButtonClose);
	}

	public void Setup(GSItem key, bool canBuy)
	{
		m_Key = key;
		if (key == null)
		{
			return;
		}
		m_KeyImage.SetSprite(key.img, false);
		m_TxtKeyName.text = key.localizedDisplayName;
		m_ButtonBuy.gameObject.SetActive(canBuy);
		if (key.ID == ResetTimerManager.DAILY_SUMMON_KEY_ID)
		{
			int seconds = Mathf.Max(0, ResetTimerManager.TimeTillNextReset(ResetTimerManager.ResetType.freeSummon));
			m_TxtMessage.text = TimeStringConverter.SecToString(seconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		}
		else
		{
			m_TxtMessage.text = LocUtil.Localize("TXT_OutOfItem_Desc", key.localizedDisplayName, "1");
		}
	}

	/// <summary>
	/// Opens the resupply menu for one key; the summoner's key list is redrawn after the purchase.
	/// </summary>
	public void ButtonBuy()
	{
		if (m_Key == null)
		{
			return;
		}
		menu_HeroSummoner summoner = GetComponentInParent<menu_HeroSummoner>();
		VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, menu =>
		{
			menu.Setup(m_Key, menu_Shop.StoreCategory.keys, 1, true, summoner, true, () =>
			{
				if (summoner != null)
				{
					summoner.ForceCheckKeys();
				}
			});
		});
		gameObject.SetActive(false);
	}

	public void ButtonClose()
	{
		gameObject.SetActive(false);
	}
}
