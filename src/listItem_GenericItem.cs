using System;
using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// Shared list entry that shows an item, currency, pet or plain sprite with an amount, optional
/// bonus badge and tooltip, and plays a scale-and-fade pop-in when Animate is called.
/// </summary>
public class listItem_GenericItem : MonoBehaviour {

    /// <summary>
    /// Public so callers can stagger the pop-in of several entries; this class never reads it
    /// itself.
    /// </summary>
    public static readonly float ANIMATION_WAIT_TIME = 0.075f;
    private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
    private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

#pragma warning disable 649
    [SerializeField] protected SpriteSwapper m_Img;
    [SerializeField] protected Text m_TxtQuantity;
    [SerializeField] protected Image m_BackgroundImage;
    [SerializeField] protected UITintable m_Tint;

    [SerializeField] protected GameObject m_AnimationHitFX; // Hit fx at the end of the animation.
    [SerializeField] protected Image m_AlternateBackground; // An image component displaying an alternate background. Useful for when the background depends on the rarity of the element.

    [SerializeField] protected Text m_BonusQuantityText;    // Extra quantity awarded from participating in an event.
    [SerializeField] protected GameObject m_BonusBanner;    // Extra quantity awarded from participating in an event.
#pragma warning restore 649

    private bool m_Animating;
    private float m_Timer;
    private AnimationCurve m_AnimationCurve;

    /// <summary>
    /// Fills an already placed entry. Equal min and max show as "x5", otherwise as a range such as
    /// "3-7".
    /// </summary>
    public void Setup(GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false) {
        // The sprite looked up by item ID is tried first; the item's own img is used only when
        // that lookup leaves no sprite.
        m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(item.ID), false);

        if (m_Img.myImg.sprite == null) {
            m_Img.SetSprite(item.img, false);
        }

        // A missing background is left untouched.
        if (!showBackground && m_BackgroundImage != null) {
            m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (m_AlternateBackground != null) {
            if (useAlternateBG) {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            } else {
                m_AlternateBackground.enabled = false;
            }
        }

        // Amount
        if (minAmount == maxAmount) {
            m_TxtQuantity.text = "x" + minAmount.ToString();
        } else {
            m_TxtQuantity.text = (minAmount + "-" + maxAmount);
        }

        // Bonus amount - in this case, this is only used for the iap pages
        SetBonusActive(false);

        TooltipButton item_tt = GetComponentInChildren<TooltipButton>();
        if (item_tt != null) {
            item_tt.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
        }
    }

    /// <summary>
    /// Setup the currency based on type
    /// </summary>
    public void SetupCurrency(int currID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false) {
        TooltipButton item_tt = GetComponentInChildren<TooltipButton>();
        if (item_tt != null) {
            item_tt.SetTooltip("currency " + currID);
        }

        switch (currID) {
        case 42:
            m_Img.SetSprite("UI_Eco_DaveCoin",false);
            break;
        case 2:
            m_Img.SetSprite("UI_Eco_Coin", false);
            break;
        case 1:
            m_Img.SetSprite("UI_Eco_Crowns", false);
            break;
        default:
            Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
            break;
        }
        
        if (!showBackground && m_BackgroundImage != null) {
            m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (m_AlternateBackground != null) {
            if (useAlternateBG) {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            } else {
                m_AlternateBackground.enabled = false;
            }
        }

        if (minAmount == maxAmount) {
            m_TxtQuantity.text = "x" + minAmount.ToString();
        } else {
            m_TxtQuantity.text = (minAmount + "-" + maxAmount);
        }

        // Bonus amount - in this case, this is only used for the iap pages
        SetBonusActive(false);
    }

    /// <summary>
    /// Instantiates a generic item given its ID
    /// </summary>
    public static listItem_GenericItem InstantiateAsItem(int itemID, int amount, bool showBackground = true, bool useAlternateBG = false, int bonusAmount = 0) {
        GSItem item = DB.ItemDB.GetItem(itemID);
        if (item == null) {
            return null;
        }

        listItem_GenericItem newItem = Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        newItem.m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(itemID), false);
        if (newItem.m_Img.myImg.sprite == null) {
            newItem.m_Img.SetSprite(DB.ItemDB.GetItem(itemID).img, false);
        }
        if (!showBackground && newItem.m_BackgroundImage != null) {
            newItem.m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }

        // Amount
		newItem.m_TxtQuantity.text = Str.Build("x", (amount - bonusAmount).ToString());

        // Bonus amount
        newItem.SetBonusActive(bonusAmount > 0, Str.Build("+", bonusAmount.ToString()));

        TooltipButton item_tt = newItem.GetComponentInChildren<TooltipButton>();
        if (item_tt != null) {
            item_tt.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
        }

        return newItem;
    }

    /// <summary>
    /// This overload always shows "min-max", even when both are equal, and does not fall back to
    /// item.img when the ID sprite lookup finds nothing.
    /// </summary>
    public static listItem_GenericItem InstantiateAsItem(int itemID, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false) {
        GSItem item = DB.ItemDB.GetItem(itemID);
        if (item == null) {
            return null;
        }

        listItem_GenericItem newItem = Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        newItem.m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(itemID), false);
        if (!showBackground && newItem.m_BackgroundImage != null) {
            newItem.m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }

        // Amount
        newItem.m_TxtQuantity.text = (minAmount + "-" + maxAmount);

        // Bonus amount - in this case, this is only used for the iap pages
        newItem.SetBonusActive(false);

        TooltipButton item_tt = newItem.GetComponentInChildren<TooltipButton>();
        if (item_tt != null) {
            item_tt.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
        }

        return newItem;
    }

    /// <summary>
    /// A quantity of zero or less leaves the prefab's quantity text unchanged.
    /// </summary>
    public static listItem_GenericItem InstantiateWithSprite(string spritePath, bool showBackground = true, bool useAlternateBG = false, int quantity = -1) {
        listItem_GenericItem newItem = Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));
        newItem.m_Img.SetSprite(spritePath, false);

        if (!showBackground && newItem.m_BackgroundImage != null) {
            newItem.m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }

        if (quantity > 0) {
            newItem.m_TxtQuantity.text = quantity.ToString();
        }

        newItem.SetBonusActive(false);

        return newItem;
    }

    /// <summary>
    /// Instantiates a currency item given its ID
    /// </summary>
    public static listItem_GenericItem InstantiateAsCurrency(int currID, int amount, bool showBackground = true, bool showCurrencyAmount = true, bool useAlternateBG = false, int bonusAmount = 0) {
        listItem_GenericItem newItem = Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));

        TooltipButton item_tt = newItem.GetComponentInChildren<TooltipButton>();
        if (item_tt != null) {
            item_tt.SetTooltip("currency " + currID);
        }

        switch (currID) {
        case 42:
            newItem.m_Img.SetSprite("UI_Eco_DaveCoin",false);
            break;
        case 2:
            newItem.m_Img.SetSprite("UI_Eco_Coin", false);
            break;
        case 1:
            newItem.m_Img.SetSprite("UI_Eco_Crowns", false);
            break;
        default:
            Debug.LogError("[listItem_GenericItem.cs] trying to load an icon for an unknown currency: " + currID);
            break;
        }

        // Amount
        if (showCurrencyAmount) {
            newItem.m_TxtQuantity.text = Str.Build("x", (amount - bonusAmount).ToString());

            // Bonus amount
            newItem.SetBonusActive(bonusAmount > 0, Str.Build("+", bonusAmount.ToString()));
        } else {
            newItem.m_TxtQuantity.text = string.Empty;
            newItem.SetBonusActive(false);
        }

        if (!showBackground && newItem.m_BackgroundImage != null) {
            newItem.m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }

        return newItem;
    }

    /// <summary>
    /// Instantiates from a raw Pet class.
    /// </summary>
    /// <param name="pet">Pet class.</param>
    /// <param name="useAlternateBG">Whether or not to use the alternate background.</param>
    public static listItem_GenericItem InstantiateAsPet(Pet pet, bool useAlternateBG = false) {
        listItem_GenericItem newItem = Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));

        // Image
        newItem.m_Img.SetSprite(pet.image, false);

        // Rarity Label
        newItem.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
        newItem.m_TxtQuantity.color = pet.rarityColor;

        // Bonus won't be used or even enabled here.
        newItem.SetBonusActive(false);

        // Tooltip
        GSItem item = DB.ItemDB.GetItem(pet.itemID);
        // Without a matching item the entry keeps the prefab's tooltip.
        if (item != null) {
            TooltipButton item_tt = newItem.GetComponentInChildren<TooltipButton>();
            if (item_tt != null) {
                item_tt.SetCustomTooltipWithImage(pet.localizedName, item.localizedDisplayDescription, pet.image);
            }
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }
        return newItem;
    }

    /// <summary>
    /// Instantiates from a GSPet class.
    /// </summary>
    /// <param name="pet">GSPet class.</param>
    /// <param name="useAlternateBG">Whether or not to use the alternate background.</param>
    public static listItem_GenericItem InstantiateAsGSPet(GSPet pet, bool useAlternateBG = false) {
        listItem_GenericItem newItem = Instantiate<listItem_GenericItem>(Resources.Load<listItem_GenericItem>(ResourcePaths.LISTITEM_GENERIC_RESOURCES_PATH));

        // Image
        newItem.m_Img.SetSprite(pet.image, false);

        // Rarity Label
        newItem.m_TxtQuantity.text = pet.localizedRarity.ToUpper();
        newItem.m_TxtQuantity.color = pet.rarityColor;

        // Bonus won't be used or even enabled here.
        newItem.SetBonusActive(false);

        // Tooltip
        GSItem item = DB.ItemDB.GetItem(pet.itemID);
        if (item != null) {
            TooltipButton item_tt = newItem.GetComponentInChildren<TooltipButton>();
            if (item_tt != null) {
                item_tt.SetCustomTooltipWithImage(pet.localizedName, item.localizedDisplayDescription, pet.image);
            }
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }
        return newItem;
    }

    /// <summary>
    /// Animates the reward. We place that here in order to save up on GameObjects
    /// </summary>
    /// <param name="transform">Transform.</param>
    /// <param name="animationCurve">Animation curve.</param>
    public static void Animate(Transform transform, AnimationCurve animationCurve) {
        listItem_GenericItem item = transform.GetComponent<listItem_GenericItem>();

        if (item == null) {
            return;
        }

        if (transform.GetComponent<UIButtonBloop>() != null) {
            // Keeps the bloop effect quiet on the same object while this animation plays.
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
        }

        item.m_Animating = true;
        item.m_Timer = 0;
        item.m_AnimationCurve = animationCurve;
    }

    //___________
    // PRIVATE METHODS
    private void Update() {
        // Animation
        if (m_Animating) {
            m_Timer += Time.deltaTime;

            // The curve is sampled on 0..1 over 0.3 s, but the timer can overshoot 1 on the final
            // frame before it snaps to the end state.
            float percentage = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);

            // Unclamped so curve values outside 0..1 overshoot: 0 gives scale 3, 1 gives scale 1,
            // 1.2 gives 0.6.
            transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3, Vector3.one, percentage);
            // Alpha fades in over the first 0.05 s only, much sooner than the 0.3 s scale.
            m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));

            // The final frame forces exact scale 1 and full alpha, so the end state never depends
            // on where the curve ends.
            if (m_Timer > TOTAL_ANIMATION_DURATION) {
                transform.localScale = Vector3.one;
                m_Tint.SetAlpha(1.0f);

                // HitFX.
                if (m_AnimationHitFX != null) {
                    m_AnimationHitFX.SetActive(true);
                }

                m_Animating = false;
            }
        }
    }

    /// <summary>
    /// Actives / deactives the Bonus object, and updates the target bonus text.
    /// </summary>
    private void SetBonusActive(bool active, string bonusText = null) {
        // Banner and text are optional; the text shows only when active with non-empty text.
        if (m_BonusBanner != null) {
            m_BonusBanner.SetActive(active);
        }

        // Extra amount text visible if possible
        if (m_BonusQuantityText != null) {
            m_BonusQuantityText.gameObject.SetActive(active && !Str.IsEmpty(bonusText));

            // Native / extra text.
            if (active && !Str.IsEmpty(bonusText)) {
                LocUtil.AssignText(m_BonusQuantityText, bonusText);
            }
        }
    }
}
