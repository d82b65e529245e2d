/*
 * Shows a reward tooltip over an event challenge checkpoint. Setup reparents it to the
 * checkpoint's tooltip anchor and nudges it to stay on screen. It then fills in hero or hero-token
 * art, rarity and quantity based on the reward category. It switches between the battle-reward
 * title and the collect title before zooping the tooltip in. The checkpoint and tap callback saved
 * in Setup are what Tapped later passes back, so Setup must run before a tap is handled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class EventChallengeTooltip : MonoBehaviour 
{
	public GameObject heroPieceBG;
	public SpriteSwapper heroImage;
	public SpriteSwapper heroTokenImage;
	public SpriteSwapper heroRarity;
	public Text title;
	public Text collectTitle;
	public Text hero;
	public Text rarity;
	public Text quantity;
	public ZoopAnimation zoop;
	public GameObject behindCollectDark;

	Action<listItem_EventChallengeCheckpoint> onTap;
	listItem_EventChallengeCheckpoint checkpoint;

	public void Setup(listItem_EventChallengeCheckpoint checkpoint, Action<listItem_EventChallengeCheckpoint> onTap)
	{
		this.onTap = onTap;
		this.checkpoint = checkpoint;
		transform.SetParent(checkpoint.tooltipPosition);
		var rectTransform = transform as RectTransform;
		rectTransform.anchoredPosition = Vector2.zero;

		// force this tooltip's rect to be fully visible on the screen
		var screenRect = Core.Util.ScreenRectForRectTransform(rectTransform, null);
		// Clamps the screen-space corner so the rect fits inside the screen, then shifts the
		// tooltip by the difference. For example, a 200-wide rect at x 900 on a 1000-wide screen
		// clamps to 800 and moves 100 left.
		var visibleScreenRect = new Rect(
			new Vector2(
				Mathf.Clamp(screenRect.x, 0, Screen.width - screenRect.width),
				Mathf.Clamp(screenRect.y, 0, Screen.height - screenRect.height)),
			screenRect.size);
		rectTransform.anchoredPosition += visibleScreenRect.position - screenRect.position;

		// get rid of the odd Z value, if present
		var tmp = transform.localPosition;
		tmp.z = 0;
		transform.localPosition = tmp;

		transform.localScale = Vector3.one;

		switch ((ItemCategory)checkpoint.rewardItem.category)
		{
			case ItemCategory.Unit:
				heroImage.SetSprite(checkpoint.staticCharacter.image);
				heroRarity.SetSprite(checkpoint.staticCharacter.rarityIcon);
				heroImage.gameObject.SetActive(true);
				heroPieceBG.gameObject.SetActive(false);
				quantity.gameObject.SetActive(false);
				LocUtil.AssignText(rarity, checkpoint.staticCharacter.localizedRarityName.ToUpper() + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_ItemDetails_Hero.ToUpper());
				break;
			case ItemCategory.UnitPiece:
				heroTokenImage.SetSprite(checkpoint.staticCharacter.image);
				heroPieceBG.SetActive(true);
				heroImage.gameObject.SetActive(false);
				// Finds the crafting entry for this exact reward item among the flattened rewards
				// of the challenge battle.
				var itemQC = DB.CraftingDB.FlattenItemQC(checkpoint.challengeBattle.rewardItemID)
					.FirstOrDefault(x => x.item.ID == checkpoint.rewardItem.ID);

				// Shows the integer average of the quantity range, so min 3 and max 6 displays x4.
				quantity.text = "x" +  ((itemQC.minQuantity + itemQC.maxQuantity) / 2);
				quantity.gameObject.SetActive(true);
				LocUtil.AssignText(rarity, checkpoint.staticCharacter.localizedRarityName.ToUpper() + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_ItemDetails_Token.ToUpper());
				break;
			default:
				Debug.LogError("Unhandled challenge event tooltip item category: " + ((ItemCategory)checkpoint.rewardItem.category), null);
				break;
		}

		// Ready to collect means beaten but not yet collected. In that case only the collect title
		// shows, and the dark backdrop is left as it was.
		var collectReady = checkpoint.beaten && !checkpoint.collected;

		// change all of the title text
		if (!collectReady)
		{
			LocUtil.AssignText(title, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_Battle.ToUpper() + " " + checkpoint.challengeBattle.battleIndex + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_Reward.ToUpper());
			behindCollectDark.SetActive(false);
		}

		title.gameObject.SetActive(!collectReady);
		collectTitle.gameObject.SetActive(collectReady);

		hero.text = checkpoint.staticCharacter.localizedDisplayName + " " + checkpoint.staticCharacter.localizedName;
		rarity.color = checkpoint.staticCharacter.rarityColor;

		zoop.ZoopEvent(true, true);
	}

	/// <summary>
	/// Does nothing when Setup was given no callback.
	/// </summary>
	public void Tapped()
	{
		if (onTap != null)
		{
			onTap(checkpoint);
		}
	}

	public void Close()
	{
		ZoopAnimation.StartZoop(gameObject, false);
	}
}
