using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;

/// <summary>
/// Guild Gift List Item.
/// </summary>
public class listItem_GuildGifts : MonoBehaviour {
	#region Attribuetes
#pragma warning disable 649
	[SerializeField] private Text m_GiftTitle;
	[SerializeField] private Text m_GiftGiver;
	[SerializeField] private SpriteSwapper m_GiftImage;
	[SerializeField] private Transform m_ItemObject;
	[SerializeField] private GameObject m_CountContainer;
	[SerializeField] private Text m_Count;
#pragma warning restore 649

	private int count;
	private ServerObjects.GuildGift m_Gift;
	private GSGuildGifts m_GsGift;
	private menu_GuildGifts m_ParentMenu;
	public Spine.Unity.SkeletonGraphic m_CollectButtonFX;
	public Spine.Unity.SkeletonGraphic m_CollectOutroFX;

	/// <summary>
	/// Gets the guild gift.
	/// </summary>
	/// <value>The gift.</value>
	public ServerObjects.GuildGift Gift {
		get {
			return m_Gift;
		}
	}

	/// <summary>
	/// Get this gift name id.
	/// </summary>
	/// <value>The gift I.</value>
	public string GiftID {
		get {
			return m_GsGift.name_id;
		}
	}
	#endregion

	#region Methods
	/// <summary>
	/// Init the specified gift and parent.
	/// </summary>
	/// <param name="gift">Gift.</param>
	/// <param name="parent">Parent.</param>
	public void Init(ServerObjects.GuildGift gift, menu_GuildGifts parent, GSGuildGifts gsgift) {
		// Setup animation state.
		m_CollectButtonFX.gameObject.SetActive(true);
		m_CollectOutroFX.gameObject.SetActive(false);

		m_ParentMenu = parent;
		m_Gift = gift;
		m_GsGift = gsgift;

		// Set image.
		m_GiftImage.SetSprite(gsgift.img, false);

		// Prevent accidentally clicking 1000 times in a second.
		bool canClaimMultiple = !m_GsGift.show_giver;
		if (canClaimMultiple) {
			// Init count.
			count = 1;
			m_Count.text = count.ToString();
		}

		// Set the container.
		m_CountContainer.SetActive(canClaimMultiple);

		// Setup text. It's necessary to localize the gift description beforehand to pass it as a parameter to the gift title localization.
		m_GiftGiver.text = string.Empty;
		// Both texts get the decoded giver name as a format argument when shown, and an empty
		// string otherwise.
		LocUtil.LocalizeAndAssignText(m_GiftTitle, gsgift.title, m_GsGift.show_giver ? GameUtil.DecodeNonAsciiString(m_Gift.giverName) : string.Empty);
		LocUtil.LocalizeAndAssignText(m_GiftGiver, gsgift.desc, m_GsGift.show_giver ? GameUtil.DecodeNonAsciiString(m_Gift.giverName) : string.Empty);

		// Add the reward
		GSItem item = DB.ItemDB.GetItem(m_GsGift.reward_item_id);
		// The reward entry is always built with a quantity of 1.
		listItem_HorizontalReward.CreateRewardItems(item, 1, m_ItemObject.transform);
	}

	/// <summary>
	/// Increments the counter.
	/// </summary>
	public void IncrementCounter() {
		count++;
		m_Count.text = count.ToString();
	}

	/// <summary>
	/// Claims the gift.
	/// </summary>
	public void ClaimGift() {
		// Animate button
		m_CollectButtonFX.gameObject.SetActive(false);
		m_CollectOutroFX.gameObject.SetActive(true);
		m_CollectOutroFX.AnimationState.SetAnimation(0, "Outro_Button_FX", false);

		// Send server request.
		ServerManager.Instance.SendMSG_redeemGuildItem(m_Gift.guildGiftId, m_GsGift.show_giver ? 1 : count, (ServerObjects.ServerObj_Response resp) => {
			// The parent is told whether several could have been claimed, and the reward sequence
			// opens with the server response.
			m_ParentMenu.GiftRedeemed(this, !m_GsGift.show_giver);
			VillageManager.Instance.OpenMenu<RewardSequenceScreen>(
				VillageManager.MenuType.Menu_RewardSequence, 
				(RewardSequenceScreen menu) => {
					menu.Setup(
						resp,
						m_GsGift.chestArt);
				});
		});
	}
	#endregion
}
