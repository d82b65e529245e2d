/*
 * Shows a reward screen by opening the rewards menu through the village manager and handing it a
 * bundle of crowns, coins, items and units. Each of the two static entry points builds the bundle,
 * one from plain crown and coin counts and one by summing a server response. The bundle and the
 * end callback reach Setup only once the opened menu instance is passed to the delegate. Setup
 * hides every display element and then starts the reward sequence coroutine with them.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DG.Tweening;
using System.Collections.Generic;
using Spine.Unity;
using System;

public partial class menu_ShowRewards : GameMenu 
{ 
	[SerializeField] SkeletonGraphic m_SkeletonSuccess;
	[SerializeField] RectTransform flySpriteAnchorCoin;
	[SerializeField] RectTransform flySpriteAnchorCrown;
	[SerializeField] RectTransform flySpriteAnchorStamina;
	[SerializeField] SpriteSwapper m_RewardIcon;
	[SerializeField] SpriteSwapper m_HeroPieceIcon;
	[SerializeField] RectTransform m_HeroPieceObject;
	[SerializeField] Image m_BGBlack;
	[SerializeField] Text m_TextQuantity;

	private float m_Animtime_blackBGIn = 0.1f;
	private float m_Animtime_blackBGOut = 0.22f;
	/// <summary>
	/// Holds one batch of rewards; both lists start empty, so the sequence can walk them even when
	/// the response had none.
	/// </summary>
	private class RewardsToShow
	{
		public int crowns;
		public int coins;
		public List<ServerObjects.itemsAddedObj> items = new List<ServerObjects.itemsAddedObj>();
		public List<ServerObjects.unitDataObj> units = new List<ServerObjects.unitDataObj>();
	}
 
	public static void ShowRewards(int crowns, int coins, Action<bool> endCallback = null)
	{
		RewardsToShow showRew = new RewardsToShow
		{
			crowns=crowns,
			coins=coins
		};

		VillageManager.Instance.OpenMenu<menu_ShowRewards>(VillageManager.MenuType.Menu_ShowRewards, delegate (menu_ShowRewards menu)
		{
			menu.Setup(showRew, endCallback);
		});
	}


	public static void ShowRewards(ServerObjects.ServerObj_Response resp, Action<bool> endCallback = null)
	{
		// Null collections in the response are skipped and leave the defaults of zero and empty
		// lists.
		RewardsToShow showRew = new RewardsToShow();
		if (resp.curAdded != null)
		{
			foreach (var curr in resp.curAdded)
			{					
				// Type 1 adds to crowns and type 2 to coins, and any other type is dropped; for
				// example, type 1 entries of 5 and 10 give 15 crowns.
				if (curr.currencyType == 1)
					showRew.crowns += curr.amount;
				else if (curr.currencyType == 2)
					showRew.coins += curr.amount;
			}
		}

		if (resp.itemsAdded != null)
		{
			showRew.items.AddRange(resp.itemsAdded);
		}

		if (resp.unitsAdded != null)
		{
			// Only the dictionary's values are kept, so its keys play no part in the display.
			showRew.units.AddRange(resp.unitsAdded.Values);
		}


		VillageManager.Instance.OpenMenu<menu_ShowRewards>(VillageManager.MenuType.Menu_ShowRewards, delegate (menu_ShowRewards menu)
		{
			menu.Setup(showRew, endCallback);
		});
	}
 
	private void Setup(RewardsToShow rts, Action<bool> endCallback = null)
	{
		// Hiding first clears whatever a previous run left visible, so the sequence starts from a
		// blank screen.
		HideAllElements();

		StartCoroutine(ShowRewardSequence(rts, endCallback));
	}

	private void HideAllElements()
	{
		m_SkeletonSuccess.gameObject.SetActive(false);
		flySpriteAnchorCoin.gameObject.SetActive(false);
		flySpriteAnchorCrown.gameObject.SetActive(false);
		flySpriteAnchorStamina.gameObject.SetActive(false);
		m_RewardIcon.gameObject.SetActive(false);
		m_HeroPieceIcon.gameObject.SetActive(false);
		m_HeroPieceObject.gameObject.SetActive(false);
		m_BGBlack.gameObject.SetActive(false);
	}
}
