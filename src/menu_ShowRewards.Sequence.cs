/*
 * Plays the reward reveal as a coroutine. It fades in the black background and shows each reward's
 * element with an "xN" count for half a second. It then hides everything, waits for the fade-out,
 * reports completion and closes the menu. ShowOne is the shared step that toggles one element and
 * sets the shared quantity text.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class menu_ShowRewards
{
	/// <summary>
	/// This is the time per reward. For example, two items, one hero and some coins take 4 × 0.5 =
	/// 2 s between the fades.
	/// </summary>
	private const float REWARD_SHOW_TIME = 0.5f;

	/// <summary>
	/// Shows each reward in turn behind the black background: crowns, coins, then items, then heroes.
	/// The menu closes at the end and the callback hears that the sequence finished.
	/// </summary>
	private IEnumerator ShowRewardSequence(RewardsToShow rts, Action<bool> endCallback)
	{
		m_BGBlack.gameObject.SetActive(true);
		yield return new WaitForSeconds(m_Animtime_blackBGIn);
		m_SkeletonSuccess.gameObject.SetActive(true);

		if (rts.crowns > 0)
		{
			yield return ShowOne(flySpriteAnchorCrown.gameObject, rts.crowns);
		}
		if (rts.coins > 0)
		{
			yield return ShowOne(flySpriteAnchorCoin.gameObject, rts.coins);
		}
		foreach (ServerObjects.itemsAddedObj item in rts.items)
		{
			GSItem itemData = GSStaticData<GSItem>.ByID(item.itemID.ToString());
			// An item with no GSItem row keeps whatever sprite the icon showed before.
			if (itemData != null)
			{
				m_RewardIcon.SetSprite(itemData.img);
			}
			yield return ShowOne(m_RewardIcon.gameObject, item.quantity);
		}
		foreach (ServerObjects.unitDataObj unit in rts.units)
		{
			GSCharacter character = GSCharacter.ByClassID(unit.classID);
			if (character != null)
			{
				m_HeroPieceIcon.SetSprite(character.image);
			}
			// The hero icon is separate from the hero piece object that ShowOne toggles, so it is
			// switched on and off around each hero.
			m_HeroPieceIcon.gameObject.SetActive(true);
			yield return ShowOne(m_HeroPieceObject.gameObject, 1);
			m_HeroPieceIcon.gameObject.SetActive(false);
		}

		HideAllElements();
		yield return new WaitForSeconds(m_Animtime_blackBGOut);
		if (endCallback != null)
		{
			// The callback hears true before CloseMenu runs.
			endCallback(true);
		}
		CloseMenu();
	}

	private IEnumerator ShowOne(GameObject element, int quantity)
	{
		element.SetActive(true);
		m_TextQuantity.text = "x" + quantity;
		yield return new WaitForSeconds(REWARD_SHOW_TIME);
		element.SetActive(false);
	}
}
