/*
 * Shows a popup for one progression-event goal, with a title, an icon and a reward list, placed
 * above a target element and kept inside the canvas. Setup stores the goal, progress and target,
 * then looks up tooltip data; only when that data exists does it fill the display and compute a
 * position. SetupDisplay builds the header from the goal's required count and a name chosen by
 * progression type. It also builds a comma-separated reward list from the flattened reward item.
 * Update starts a close animation on a click outside the popup, and m_Closing stops that close
 * from starting again while it runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventProgressionTootip : MonoBehaviour
{
    [SerializeField] private SpriteSwapper m_Image = null;
    [SerializeField] private Text m_TitleText = null;
    [SerializeField] private Text m_DescriptionText = null;
    [SerializeField] private GameObject m_CollectContainer = null;
    /// <summary>
    /// Extra vertical gap, added in GetYPosition, between the target and the popup.
    /// </summary>
    [SerializeField] private float m_YOffset = 10f;


    private RectTransform m_RectTransform = null;
    private RectTransform m_TargetTransform = null;
    private GSProgressionEventGoal m_GoalData = null;
    private int m_Progress = 0;
    private bool m_Collected = false;
    private GSTooltip m_Tooltip = null;
    private ZoopAnimation m_ZoopAnimation = null;
    /// <summary>
    /// True from an outside click until the close animation's callback runs, so repeated clicks
    /// don't restart the close.
    /// </summary>
    private bool m_Closing = false;


    private void Awake()
    {
        m_RectTransform = transform as RectTransform;
        // Passing true also finds the animation on an inactive child, since this object is often
        // inactive.
        m_ZoopAnimation = GetComponentInChildren<ZoopAnimation>(true);
    }


    private void Update()
    {
        // The close only triggers on a press this frame whose screen point falls outside the
        // popup's own rect.
        if (!m_Closing && 
            Input.GetMouseButtonDown(0) && 
            !RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, Input.mousePosition))
        {
            m_Closing = true;
            ZoopAnimation.StartZoop(m_ZoopAnimation.gameObject, false, delegate ()
            {
                m_Closing = false;
            });
        }
    }


    public void Setup(GSProgressionEventGoal goalData, int progress, bool collected, RectTransform target)
    {
        m_GoalData = goalData;
        m_Progress = progress;
        m_Collected = collected;
        m_TargetTransform = target;

        // If no tooltip matches the goal's rewardTooltipID, the fields are stored but nothing is
        // displayed or positioned.
        m_Tooltip = GSStaticData<GSTooltip>.ByID(m_GoalData.rewardTooltipID);

        if (m_Tooltip != null)
        {
            SetupDisplay();
            // SetPosition runs after SetupDisplay because the clamping reads the popup's rect
            // size, which is only current after SetupDisplay forces a layout rebuild.
            SetPosition();

            // Hide the object while we test the series of events above...currently
            // those events call SetActive(true/false) in an improper order which means
            // we can't rely on the final calling being correct.  It's brittle, let's call
            // it true now and just always leave it false as the last call.
            gameObject.SetActive(false);
            
            // Always start closed
            m_ZoopAnimation.ZoopEvent(true);
        }
    }


    private void SetupDisplay()
    {
        GSProgressionEvent progData = GSStaticData<GSProgressionEvent>.ByID(m_GoalData.progressionEventID);
        // The name stays empty for an unsupported progression type or a missing item, so the
        // header is localized with an empty name.
        string name = string.Empty;

        if (progData != null)
        {
            switch (progData.progressionType)
            {
                case GSProgressionEvent.ProgressionType.item:
                    GSItem itemData = DB.ItemDB.GetItem(progData.progressionId);
                    if (itemData != null)
                    {
                        name = itemData.localizedDisplayName;
                    }
                    break;
                case GSProgressionEvent.ProgressionType.xp:
                    name = "XP";
                    break;
                case GSProgressionEvent.ProgressionType.summon:
                case GSProgressionEvent.ProgressionType.bounty:
                case GSProgressionEvent.ProgressionType.pvp_kills:
                    name = LocUtil.Localize(progData.resourceName);
                    break;
                default:
                    Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}", progData.progressionType);
                    break;
            }
            

            string headerText = LocUtil.Localize(m_Tooltip.headerText, m_GoalData.requiredCount, name);
            string descriptionText = string.Empty;

            // The reward item is looked up by its ID converted to a string; if none is found, the
            // description stays empty.
            GSItem rewardData = GSStaticData<GSItem>.ByID(m_GoalData.rewardItemID.ToString());
            if (rewardData != null)
            {
                // Hacktackular - since we're not using the event provided rewards, those rewards will be in the QuantityChance flattened
                // list.  We don't want to display those since they can display stuff like coins in 100% chance increments and whatnot.  So
                // exclude those categories.
                List<DB.CraftingDB.QuantityChanceItem> rewards = new List<DB.CraftingDB.QuantityChanceItem>();
                // The reward category chooses the flattening routine. Switch items are flattened
                // by name_id, while the other routines take the numeric reward ID.
                switch (rewardData.category)
                {
                    case (int)JWGame.GSItem.Category.Pack:
                        rewards = DB.CraftingDB.FlattenPackQC(m_GoalData.rewardItemID);
                        break;

                    case (int)JWGame.GSItem.Category.Switch:
                        rewards = DB.CraftingDB.FlattenMultipurposeQC(rewardData.name_id);
                        break;

                    case (int)JWGame.GSItem.Category.Craft:
                        rewards = DB.CraftingDB.FlattenCraftQC(m_GoalData.rewardItemID);
                        break;

                    default:
                        rewards = DB.CraftingDB.FlattenItemQC(m_GoalData.rewardItemID);
                        break;
                }

                // There can be duplicates if rewards are split in multiple QCItems.
                List<DB.CraftingDB.QuantityChanceItem> groupedRewards = new List<DB.CraftingDB.QuantityChanceItem>(DB.CraftingDB.GroupLikeItems(rewards,true).Values);

                // Order the rewards by category prior to text processing
                groupedRewards = DB.CraftingDB.SortItemsByCategory(groupedRewards);

                for (int rewardIndex = 0; rewardIndex < groupedRewards.Count; ++rewardIndex)
                {
                    DB.CraftingDB.QuantityChanceItem reward = groupedRewards[rewardIndex];
                    string description = reward.item.localizedDisplayName;
                    int? fixedHeroCount = null;

                    // If the reward is a character drop, we need to grab the character name and display its element and character type.
                    if (reward.item.category == (int)JWGame.GSItem.Category.Character)
                    {
                        // Item category 3 holds units.  In this case we need to return the GSCharacter data.
                        List<GSItemAttributes> itemAttributeList = DB.ItemDB.GetItemAttributes(reward.item.ID);
                        // The class ID comes from val1 of the first attribute entry, so this
                        // branch needs that list to be non-empty.
                        GSCharacter rewardUnit = GSCharacter.ByClassID(itemAttributeList[0].val1);

                        // Default to displaying that reward instead is the full GS data of the character drop.
                        description = Core.Str.Build(rewardUnit.localizedDisplayName, " ", rewardUnit.localizedName);

                        // If the player has the hero, we find the summonKey value override to get the drop value they'd get if they
                        // already own this unit.
                        if (BlitzHelper.currentUser.GetUnitByClassID(rewardUnit.classID) != null)
                        {
                            string summonKey = null;

                            if (reward.item != null)
                            {
                                List<GSItemAttributes> data = DB.ItemDB.GetItemAttributes(reward.item.ID);
                                // Every attribute with a non-empty stringValA overwrites
                                // summonKey, so the last one in the list wins.
                                foreach (GSItemAttributes itemAttribute in data)
                                {
                                    if (!string.IsNullOrEmpty(itemAttribute.stringValA))
                                    {
                                        summonKey = itemAttribute.stringValA;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(summonKey))
                            {
                                // For an owned hero, the count shown is the minimum number of hero
                                // pieces in the summon group, not the reward's quantity range.
                                fixedHeroCount = GSSummonGroup.BySummonGroupID(GSStaticData<GSSummonKey>.ByID(summonKey).summonGroupID).heroPiecesMin;
                            }
                            description = LocUtil.Localize("TXT_Unit_Owned_Token", description);
                        }
                    }
                    else if (reward.item.category == (int)JWGame.GSItem.Category.Token)
                    {
                        GSCharacter rewardUnit = GSCharacter.ByTokenID(reward.item.ID);
                        description = Core.Str.Build(rewardUnit.localizedDisplayName, " ", rewardUnit.localizedName);
                        description = LocUtil.Localize("TXT_Unit_Owned_Token", description);
                    }
                    else if (reward.item.category == (int)JWGame.GSItem.Category.Currency)
                    {
                        // Any currency other than coins gets the crowns text.
                        description = LocUtil.Localize(reward.currencyType == LocalUser.CurrencyEnum.coins ? "Data_GSTooltip_headerText_Coins" : "Data_GSTooltip_headerText_Crowns");
                    }

                    // The quantity prefix shows a range or a single count. For example, min 2 and
                    // max 5 give "2-5 Name", and min equal to max at 3 gives "3 Name". A fixed
                    // hero count replaces either form.
                    if (fixedHeroCount == null)
                    {
                        if (reward.minQuantity == reward.maxQuantity)
                        {
                            description = description.Insert(0, reward.minQuantity.ToString() + " ");
                        }
                        else
                        {
                            description = description.Insert(0, reward.minQuantity + "-" + reward.maxQuantity + " ");
                        }
                    }
                    else
                    {
                        description = description.Insert(0, fixedHeroCount.Value.ToString() + " ");
                    }

                    // Everything but the last reward gets separated by a comma.
                    if (rewardIndex < groupedRewards.Count - 1)
                    {
                        // With three rewards, a, b and c, the text becomes "a, b, c".
                        description += ", ";
                    }
                    descriptionText = Core.Str.Build(descriptionText, description);
                }
            }

            string icon = m_Tooltip.image;

            m_Image.SetSprite(icon);

            // A reached but uncollected goal shows the collect container and puts the header into
            // the description field. In that case the reward list isn't shown.
            if (m_Progress >= m_GoalData.requiredCount && !m_Collected)
            {
                m_CollectContainer.SetActive(true);
                m_TitleText.gameObject.SetActive(false);
                m_DescriptionText.text = headerText;
            }
            else
            {
                m_CollectContainer.SetActive(false);
                m_TitleText.gameObject.SetActive(true);
                m_TitleText.text = headerText;
                m_DescriptionText.text = descriptionText;
            }

            // The object must be active for the forced layout rebuild below to compute real sizes,
            // which GetPosition then reads.
            gameObject.SetActive(true);

            LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
        }
    }


    private void SetPosition()
    {
        // The original parent and sibling index are saved so the popup can return to its place and
        // keep its draw order.
        Transform parent = m_RectTransform.parent;
        int siblingIndex = m_RectTransform.GetSiblingIndex();
        // Parenting to the target without keeping world position and zeroing anchoredPosition puts
        // the popup at the target's anchor point.
        m_RectTransform.SetParent(m_TargetTransform, false);
        m_RectTransform.anchoredPosition = Vector2.zero;

        // Reparenting while keeping world position turns that spot into coordinates in the
        // original parent, which GetPosition then offsets and clamps.
        m_RectTransform.SetParent(parent, true);
        m_RectTransform.SetSiblingIndex(siblingIndex);
        m_RectTransform.anchoredPosition = GetPosition();
    }


    private Vector2 GetPosition()
    {
        // The bounds are the half-extents of the enclosing canvas's rect, compared against
        // anchoredPosition, so 0 is treated as the canvas centre.
        RectTransform rt = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

        float x = GetXPosition(rt);
        float y = GetYPosition(rt);

        return new Vector2(x, y);
    }


    private float GetXPosition(RectTransform canvasRect)
    {
        float halfWidth = m_RectTransform.rect.width * 0.5f;
        float halfCanvasWidth = canvasRect.rect.width * 0.5f;
        float x = m_RectTransform.anchoredPosition.x;

        // Shifts x so the popup's edge meets the canvas edge. With a canvas width of 1000 (half
        // 500), a popup width of 200 (half 100) and x = 450, the right edge of 550 exceeds 500, so
        // x becomes 400. At x = -450, the left edge of -550 is below -500, so x becomes -400.
        if (x + halfWidth > halfCanvasWidth)
        {
            x -= (x + halfWidth) - halfCanvasWidth;
        }
        else if (x - halfWidth < -halfCanvasWidth)
        {
            x += Mathf.Abs(x - halfWidth) - halfCanvasWidth;
        }

        return x;
    }


    private float GetYPosition(RectTransform canvasRect)
    {
        float halfHeight = m_RectTransform.rect.height * 0.5f;
        float halfCanvasHeight = canvasRect.rect.height * 0.5f;
        // Raises y by half the popup height, half the target height and the offset. For example, y
        // 0, popup height 100, target height 40 and offset 10 give y = 50 + 20 + 10 = 80.
        float y = m_RectTransform.anchoredPosition.y + halfHeight + m_TargetTransform.rect.height * 0.5f + m_YOffset;

        // Applies the same edge clamp vertically, pulling the popup back down from the top or up
        // from the bottom of the canvas.
        if (y + halfHeight > halfCanvasHeight)
        {
            y -= (y + halfHeight) - halfCanvasHeight;
        }
        else if (y - halfHeight < -halfCanvasHeight)
        {
            y += Mathf.Abs(y - halfHeight) - halfCanvasHeight;
        }

        return y;
    }
}
