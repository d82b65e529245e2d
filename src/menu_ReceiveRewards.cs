/*
 * Plays a reward-claim animation for a list of item IDs, one item after another. The static
 * coroutine StartRewardSequence opens the menu through VillageManager, polls each frame for the
 * instance, then runs the instance coroutine DoRewardSequence. That coroutine shows each item's
 * sprite with a zoop and a Spine "In" animation, and destroys the menu when all items are done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Spine.Unity;

public class menu_ReceiveRewards : GameMenu, IGameMenu
{
	[SerializeField] GameObject		rewardClaimSection;
	[SerializeField] SkeletonGraphic		claimAnim;
	[SerializeField] SpriteSwapper 	claimAvatar;
	[SerializeField] ZoopAnimation	claimAvatarZoop;

	public static IEnumerator StartRewardSequence(List<int> itemIDs)
	{
		// With a null or empty list, nothing opens and the coroutine only yields once.
		if (itemIDs != null && itemIDs.Count > 0)
		{
			VillageManager.Instance.OpenMenu<menu_ReceiveRewards>(VillageManager.MenuType.Menu_ReceiveRewards, null);

			// Wait for the reward menu to open...
			menu_ReceiveRewards recRewardMenu = null;
			float maxWaitTime = 5f;
			// Time.deltaTime is subtracted once per frame, so polling stops after about five
			// seconds; if the menu never appears, the sequence is skipped.
			while(recRewardMenu == null && maxWaitTime > 0f)
			{
				maxWaitTime -= Time.deltaTime;
				recRewardMenu = VillageManager.TryGetMenu<menu_ReceiveRewards>();
				yield return null;
			}

			if (recRewardMenu != null)
			{
				yield return recRewardMenu.DoRewardSequence(itemIDs);
			}
		}

		yield return null;
	}

	IEnumerator DoRewardSequence(List<int> rewardItemIDs)
	{
		rewardClaimSection.SetActive(true);

		int showRewardIndex = 0;
		while(showRewardIndex < rewardItemIDs.Count)
		{
			claimAvatar.gameObject.SetActive(true);
			claimAnim.gameObject.SetActive(false);
			claimAvatarZoop.gameObject.SetActive(true);

			GSItem item = DB.ItemDB.GetItem(rewardItemIDs[showRewardIndex]);
			if(!string.IsNullOrEmpty(DB.ItemDB.GetItem(rewardItemIDs[showRewardIndex]).img))
			{
				claimAvatar.SetSprite(item.img, true);	
			}

			if(claimAvatar.myImg.sprite == null)
			{
				Debug.LogError(string.Format("menu_ReceiveRewards.DoRewardSequence: Item with ID {0} has an invalid img {1}.", item.ID, item.img));
			}
				
			claimAvatarZoop.GetComponent<RectTransform>().localScale = new Vector3(0.3f, 0.3f, 1f);
			ZoopAnimation.StartZoop(claimAvatarZoop.gameObject, true);

			yield return new WaitForSeconds(0.4f);

			claimAnim.gameObject.SetActive(true);
			claimAnim.AnimationState.SetAnimation(0, "In", false);
			yield return new WaitForSeconds(0.17f);

			claimAvatarZoop.gameObject.SetActive(false);

			// The 0.3 second gap falls only between items, so three items give two gaps.
			if(showRewardIndex + 1 < rewardItemIDs.Count)
			{
				yield return new WaitForSeconds(0.3f);
			}

			showRewardIndex++;
		}

		yield return new WaitForSeconds(0.6f);
		// Destroys the menu's own game object after a final 0.6 second pause.
		Destroy(gameObject);

		yield return null;
	}


	public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
		}
	}
}
