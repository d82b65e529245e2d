/*
 * Builds the post-battle reward list under m_ItemRewardArea and then reveals it with a coroutine.
 * Initialize creates entries in a fixed order: an XP entry, hero pieces, other items, pets, then
 * currencies. It hides each child that has a UITintable and records heroes, items and pets in
 * lists. RewardListItemAnimate runs after that: it pops all hero pieces in together, then steps
 * through the area's children in sibling order. OnDestroy destroys the entries held in the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedRewardList : MonoBehaviour {

    /// <summary>
    /// Cap on entries Initialize creates. Entries past it are still counted but not created, so the
    /// categories created first take the slots.
    /// </summary>
    private static readonly int MAX_ITEM_REWARDS = 6;
    private static readonly float XP_SEQUENCE_START_DELAY = 0.2f;

    [SerializeField]
    private Transform m_ItemRewardArea;
    [SerializeField]
    private AnimationCurve m_AnimationCurve = new AnimationCurve();

    /// <summary>
    /// Hero-piece RectTransforms let RewardListItemAnimate animate heroes as a group and skip them
    /// in the per-child pass.
    /// </summary>
    private List<RectTransform> m_HeroPieceRewardsItems = new List<RectTransform>();
    /// <summary>
    /// These lists are what OnDestroy destroys. Currency entries are parented into the area but
    /// stored in none of them.
    /// </summary>
    private List<listItem_HeroPiece> m_RewardHeroPieces = new List<listItem_HeroPiece>();
    private List<listItem_GenericItem> m_RewardItems = new List<listItem_GenericItem>();
    private List<listItem_GenericItem> m_RewardPets = new List<listItem_GenericItem>();

    /// <summary>
    /// When set, each pause in RewardListItemAnimate becomes 0.01 seconds, so the sequence still
    /// runs but almost at once.
    /// </summary>
    [NonSerialized]
    public bool m_SkipRewardSequence = false;

    // XP_Item reference for animating bar
    [NonSerialized]
    public listItem_GenericItem m_XPItemRef;

    /// <summary>
    /// Each category bumps itemRewardCount before the cap check, so the count ends as the full
    /// total. Example: XP, 3 hero pieces and 4 other items give 8. XP, the 3 heroes and the first 2
    /// items are created, the last 2 are skipped, and the error reports 8 against 6. With
    /// playerXPTarget of 0 or less, no XP entry is made.
    /// </summary>
    public void Initialize( ServerObjects.ServerObj_Response respObj, int playerXPTarget = 0) {
        int itemRewardCount = 0;

        if (playerXPTarget > 0) {
            itemRewardCount++;

            GSItem itemObject = new GSItem();
            itemObject.category = (int)ItemConstants.Category.XP;
            m_XPItemRef = listItem_GenericItem.InstantiateWithSprite("UI_Ico_XP_Icon", true, false, playerXPTarget);
            m_XPItemRef.GetComponent<TooltipButton>().SetCustomTooltip(GSStaticData<GSTooltip>.ByID("ListItem_PlayerXP"));
            m_RewardItems.Add(m_XPItemRef);
            m_XPItemRef.transform.SetParent(m_ItemRewardArea, false);
        }
        // itemsGained is walked twice, hero pieces first, so they get slots and sibling positions
        // ahead of other items.
        if (BattleOverData.itemsGained != null) {
            foreach (int itemID in BattleOverData.itemsGained.Keys) {
                GSItem itemRef = DB.ItemDB.GetItem(itemID);
                if (itemRef.category == (int)ItemConstants.Category.HERO_PIECE) {
                    itemRewardCount++;
                    if (itemRewardCount > MAX_ITEM_REWARDS) {
                        continue;
                    }

                    listItem_HeroPiece heroReward = listItem_HeroPiece.Instantiate(GSCharacter.ByTokenID(itemRef.ID), BattleOverData.itemsGained[itemID]);
                    m_RewardHeroPieces.Add(heroReward);
                    m_HeroPieceRewardsItems.Add(heroReward.GetComponent<RectTransform>());
                    heroReward.transform.SetParent(m_ItemRewardArea, false);
                }
            }
            foreach (int itemID in BattleOverData.itemsGained.Keys) {
                GSItem itemRef = DB.ItemDB.GetItem(itemID);
                if (itemRef.category != (int)ItemConstants.Category.HERO_PIECE) {
                    itemRewardCount++;
                    if (itemRewardCount > MAX_ITEM_REWARDS) {
                        continue;
                    }

                    listItem_GenericItem rewardedItem = listItem_GenericItem.InstantiateAsItem(itemID, BattleOverData.itemsGained[itemID], true, false, BattleOverData.GetBonusItemAmount(itemID));
                    m_RewardItems.Add(rewardedItem);
                    rewardedItem.transform.SetParent(m_ItemRewardArea, false);
                }
            }
        }

        if (BattleOverData.petsAdded != null) {
            foreach (Pet pet in BattleOverData.petsAdded) {
                itemRewardCount++;
                if (itemRewardCount > MAX_ITEM_REWARDS) {
                    continue;
                }

                listItem_GenericItem petReward = listItem_GenericItem.InstantiateAsPet(pet, false);
                petReward.transform.SetParent(m_ItemRewardArea, false);
                m_RewardPets.Add(petReward);
            }
        }

        if (BattleOverData.currencyGained != null) {
            for (int i = 0; i < BattleOverData.currencyGained.Length; i++) {
                              
                itemRewardCount++;
                if (itemRewardCount > MAX_ITEM_REWARDS) {
                    continue;
                }

                int currencyType = BattleOverData.currencyGained[i].currencyType;
                listItem_GenericItem currencyReward = listItem_GenericItem.InstantiateAsCurrency(currencyType, BattleOverData.currencyGained[i].amount, 
                                                                                                 true, true, false, BattleOverData.GetBonusCurrencyAmount(currencyType));
                currencyReward.transform.SetParent(m_ItemRewardArea, false);

            }
        }

        if (itemRewardCount > MAX_ITEM_REWARDS) {
            Debug.LogError(string.Format("RewardsSequencePVE.Setup: Trying to display {0} item rewards, max is {1}", itemRewardCount, MAX_ITEM_REWARDS));
        }

        // Hide rewards until they are animated in
        foreach (Transform childTransform in m_ItemRewardArea) {
			UITintable uiTint = childTransform.GetComponent<UITintable>();
			if( uiTint == null )
				continue;

			uiTint.SetAlpha(0);
        }
    }

	/// <summary>
	/// The note joins m_RewardItems for cleanup and is animated by the per-child pass. It is not
	/// hidden by the alpha loop in Initialize if that has already run.
	/// </summary>
	public void AddInvasionNote(GSInvasionEventNotes note, InvasionEvent invasion) {
		
		listItem_NoteItem reward = listItem_NoteItem.Instantiate(note, invasion);
		m_RewardItems.Add(reward);
		reward.transform.SetParent(m_ItemRewardArea, false);
	}

    public IEnumerator RewardListItemAnimate() {
        // Animate Heroes first, different curve
        if (m_HeroPieceRewardsItems != null && m_HeroPieceRewardsItems.Count > 0) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
            for (int i = 0; i < m_HeroPieceRewardsItems.Count; i++) {
                listItem_HeroPiece.Animate(m_HeroPieceRewardsItems[i], m_AnimationCurve);
            }
        }
        if (!m_SkipRewardSequence) {
            yield return new WaitForSeconds(listItem_HeroPiece.ANIMATION_WAIT_TIME);
        } else {
            yield return new WaitForSeconds(0.01f);
        }

        // The wait runs after every child, hero pieces included, so each hero also adds one
        // item-length pause.
        foreach (Transform childTransform in m_ItemRewardArea) {
            // Skip Animating Heroes
            if (m_HeroPieceRewardsItems.Contains(childTransform.GetComponent<RectTransform>()) == false) {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_reward_zoomin");
                listItem_GenericItem.Animate(childTransform, m_AnimationCurve);
            }

            if (!m_SkipRewardSequence) {
                yield return new WaitForSeconds(listItem_GenericItem.ANIMATION_WAIT_TIME);
            } else {
                yield return new WaitForSeconds(0.01f);
            }
        }
        yield return null;
    }

    /// <summary>
    /// The null checks skip entries already destroyed elsewhere, since Unity reports a destroyed
    /// object as null.
    /// </summary>
    void OnDestroy() {
        foreach(listItem_HeroPiece item in m_RewardHeroPieces) {
            if (item != null) {
                Destroy(item.gameObject);
            }
        }

        m_RewardHeroPieces.Clear();

        foreach (listItem_GenericItem item in m_RewardItems) {
            if (item != null) {
                Destroy(item.gameObject);
            }
        }

        m_RewardItems.Clear();

        foreach (listItem_GenericItem item in m_RewardPets) {
            if (item != null) {
                Destroy(item.gameObject);
            }
        }

        m_RewardPets.Clear();
    }
}
