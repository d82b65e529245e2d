/*
 * Shows one reward slot of a gacha box and tracks how many times it has been pulled against a
 * maximum. Initialize stores the list entry and the maximum, applies the pulled count, then
 * resolves the entry's item into one of three displays: a hero card, a hero piece with a quantity,
 * or an item icon with a quantity and a tooltip. SetCountPulled is the one place that greys the
 * slot and picks its banner, and Pulled and Reset both go through it. The hero button's listeners
 * are cleared on each Initialize and added back only by the two hero displays, which also build
 * the Character that the click handlers pass to the hero info menu.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_GachaBoxReward : MonoBehaviour
{
    private GSGachaList m_GachaListItem;
    [SerializeField]
    private UITintable m_MainPanel;
    [SerializeField]
    private GameObject m_ItemPanel;
    [SerializeField]
    private GameObject m_HeroPanel;
    [SerializeField]
    private GameObject m_ExpendedPanel;
    [SerializeField]
    private GameObject m_HeroPieceImage;
    [SerializeField]
    private SpriteSwapper m_HeroImage;
    [SerializeField]
    private SpriteSwapper m_ItemImage;
    [SerializeField]
    private Text m_QuantityText;
    [SerializeField]
    private SimpleCharacterPortrait m_HeroCard;
    [SerializeField]
    private GameObject m_RareBanner;
    [SerializeField]
    private GameObject m_GenericBanner;
    [SerializeField]
    private Text m_BannerText;
    [SerializeField]
    private TooltipButton m_Tooltip;
    [SerializeField]
    private UIButtonBloop m_TooltipBloop;
    [SerializeField]
    private Button m_HeroButton;
    private int m_CountPulled;
    /// <summary>
    /// Upper bound for m_CountPulled. A value above 1 makes the banner show a remaining count
    /// instead of the rare label.
    /// </summary>
    private int m_MaxPulls;
    /// <summary>
    /// Built when a hero card or hero piece is shown, and read only by the two click handlers.
    /// </summary>
    private Character m_Character;

    public void Initialize(GSGachaList gachaListItem, int collectedCount, int collectedMax)
    {
        base.gameObject.SetActive(true);
        this.m_GachaListItem = gachaListItem;
        // The entry and the maximum must both be stored before SetCountPulled runs, because it
        // reads them to choose the tint and the banner.
        this.m_MaxPulls = collectedMax;
        this.SetCountPulled(collectedCount);
        // Drops listeners from an earlier use of this slot so that one click can't open the hero
        // menu more than once. Only the hero displays add a listener back.
        this.m_HeroButton.onClick.RemoveAllListeners();
        List<DB.CraftingDB.QuantityChanceItem> list = DB.CraftingDB.FlattenItemQC(gachaListItem.ItemID);
        GSItem item = DB.ItemDB.GetItem(gachaListItem.ItemID);
        int count = 1;
        // When the entry flattens to exactly one item, that item and its minimum quantity replace
        // the looked-up item and the default count of 1. With zero or several entries, the entry's
        // own item is shown with count 1.
        if (list.Count == 1)
        {
            item = list[0].item;
            count = list[0].minQuantity;
        }
        switch ((ItemCategory)item.category)
        {
            case ItemCategory.Unit:
                {
                    List<GSItemAttributes> itemAttributes = DB.ItemDB.GetItemAttributes(item.ID);
                    // The first attribute's val1 is used as the class id. An empty attribute list
                    // gives no character.
                    GSCharacter character = (itemAttributes.Count <= 0) ? null : GSCharacter.ByClassID(itemAttributes[0].val1);
                    if (character == null)
                    {
                        Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit type item \"" + item.name + "\" with id \"" + item.ID + "\".");
                        // Stops before any panel is set up, though the pulled state and banner
                        // were already applied above.
                        return;
                    }
                    this.InitializedHeroCard(character);
                    break;
                }
            case ItemCategory.UnitPiece:
                {
                    GSCharacter character = GSCharacter.ByTokenID(item.ID);
                    if (character == null)
                    {
                        Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit piece type item \"" + item.name + "\" with id \"" + item.ID + "\".");
                        return;
                    }
                    // The quantity shown is count times the entry multiplier, for example 3 tokens
                    // × 2 gives 6.
                    this.InitializedHeroPiece(character, count, gachaListItem.multiplier);
                    break;
                }
            case ItemCategory.GiveCurrency:
                // Currency shows its own sprite path and database amount in place of the flattened
                // count.
                this.InitializeItem(item, DB.ItemDB.CurrencySpritePath(item.ID, false), DB.ItemDB.CurrencyAmount(item.ID), gachaListItem.multiplier);
                break;
            case ItemCategory.Xp:
                {
                    string image = item.img;
                    // A flattened count above 1 is used as it is. Otherwise the amount comes from
                    // LootTokenAmount. Example: a single entry with minimum 5 and multiplier 2
                    // displays the formatted 10.
                    int quantity = (count <= 1) ? DB.ItemDB.LootTokenAmount(item.ID) : count;
                    this.InitializeItem(item, image, quantity, gachaListItem.multiplier);
                    break;
                }
            case ItemCategory.GuildGift:
                {
                    this.InitializeItem(item, item.img, count, gachaListItem.multiplier);
                    GSGuildGifts guildGift = GSGuildGifts.ByNameId(item.name_id);
                    // Runs after InitializeItem so that the chance tooltip for the gift's reward
                    // item replaces the custom tooltip InitializeItem just set.
                    this.m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", guildGift.reward_item_id);
                    break;
                }
            default:
                this.InitializeItem(item, item.img, count, gachaListItem.multiplier);
                break;
        }
    }

    /// <summary>
    /// Resets only the stored data and listeners. Panels, tint and banners keep their last state
    /// until Initialize or SetCountPulled runs again.
    /// </summary>
    public void Clear()
    {
        this.m_GachaListItem = null;
        this.m_MaxPulls = 0;
        this.m_CountPulled = 0;
        this.m_HeroButton.onClick.RemoveAllListeners();
    }

    public GSGachaList GetGachaListItem()
    {
        return this.m_GachaListItem;
    }

    public int GetPullsRemaining()
    {
        // Not clamped: a count of 4 against a maximum of 3 returns -1.
        return this.m_MaxPulls - this.m_CountPulled;
    }

    public void Pulled()
    {
        this.SetCountPulled(this.m_CountPulled + 1);
    }

    public void Reset()
    {
        this.SetCountPulled(0);
    }

    /// <summary>
    /// Any count at or above the maximum shows the expended panel and a grey tint. Example: with a
    /// maximum of 3, a count of 1 stays white and shows 2 left, and a count of 3 turns grey and
    /// shows 0 left.
    /// </summary>
    public void SetCountPulled(int countPulled)
    {
        this.m_CountPulled = countPulled;
        if (this.m_CountPulled >= this.m_MaxPulls)
        {
            this.m_ExpendedPanel.SetActive(true);
            this.m_MainPanel.SetTint(Color.grey);
        }
        else
        {
            this.m_ExpendedPanel.SetActive(false);
            this.m_MainPanel.SetTint(Color.white);
        }
        // A maximum above 1 always shows the remaining count, on the rare or the generic banner. A
        // single-pull slot shows a banner only when rare. With no entry stored, every banner is
        // hidden.
        if (this.m_GachaListItem != null && this.m_MaxPulls > 1)
        {
            this.m_RareBanner.SetActive(this.m_GachaListItem.rare);
            this.m_GenericBanner.SetActive(!this.m_GachaListItem.rare);
            this.m_BannerText.gameObject.SetActive(true);
            LocUtil.AssignText(this.m_BannerText, string.Format(ScriptLocalization.TXT_UI_Gacha_Left.ToUpper(), GameUtil.FormatNumber(this.m_MaxPulls - this.m_CountPulled)));
        }
        else if (this.m_GachaListItem != null && this.m_GachaListItem.rare)
        {
            this.m_RareBanner.SetActive(true);
            this.m_GenericBanner.SetActive(false);
            this.m_BannerText.gameObject.SetActive(true);
            LocUtil.AssignText(this.m_BannerText, ScriptLocalization.TXT_UI_Gacha_Rare.ToUpper());
        }
        else
        {
            this.m_RareBanner.SetActive(false);
            this.m_GenericBanner.SetActive(false);
            this.m_BannerText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shared setup for every non-hero item. It shows the icon panel, hides the hero visuals, and
    /// makes the tooltip interactive and the icon its bloop target.
    /// </summary>
    private void InitializeItem(GSItem item, string image, int quantity, int multiplier)
    {
        this.m_ItemPanel.SetActive(true);
        this.m_HeroPanel.SetActive(false);
        this.m_HeroPieceImage.SetActive(false);
        this.m_ItemImage.gameObject.SetActive(true);
        this.m_ItemImage.SetSprite(image, false);
        LocUtil.AssignText(this.m_QuantityText, "x" + GameUtil.FormatNumber(quantity * multiplier));
        this.m_Tooltip.m_Interactable = true;
        // The tooltip image is always item.img, even when the icon shows a different sprite passed
        // in, such as a currency sprite.
        this.m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
        this.m_TooltipBloop.m_TransformToBloop = this.m_ItemImage.transform;
    }

    /// <summary>
    /// Shows the hero's image in the item panel with a quantity. The hover tooltip is turned off,
    /// and the hero button opens the info menu through OnTokenHeroClicked.
    /// </summary>
    private void InitializedHeroPiece(GSCharacter staticCharacter, int quantity, int multiplier)
    {
        this.m_ItemPanel.SetActive(true);
        this.m_HeroPanel.SetActive(false);
        this.m_HeroPieceImage.SetActive(true);
        this.m_ItemImage.gameObject.SetActive(false);
        this.m_Tooltip.m_Interactable = false;
        this.m_HeroImage.SetSprite(staticCharacter.image, false);
        LocUtil.AssignText(this.m_QuantityText, "x" + GameUtil.FormatNumber(quantity * multiplier));
        this.m_TooltipBloop.m_TransformToBloop = this.m_HeroPanel.transform;
        this.m_HeroButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnTokenHeroClicked));
        // Builds the Character once at setup with these fixed arguments, so each click reuses the
        // same instance.
        this.m_Character = Character.FromCharacter(staticCharacter, 0, 0, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
    }

    /// <summary>
    /// Shows the full hero card in place of the item panel, with no quantity text. Clicks go
    /// through OnHeroButtonClicked.
    /// </summary>
    private void InitializedHeroCard(GSCharacter staticCharacter)
    {
        this.m_ItemPanel.SetActive(false);
        this.m_HeroPanel.SetActive(true);
        this.m_HeroCard.InitializeStaticCharacter(staticCharacter, string.Empty);
        this.m_Tooltip.m_Interactable = false;
        this.m_TooltipBloop.m_TransformToBloop = this.m_HeroPanel.transform;
        this.m_HeroButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnHeroButtonClicked));
        this.m_Character = Character.FromCharacter(staticCharacter, 0, 0, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
    }

    private void OnHeroButtonClicked()
    {
        // The card handler passes false to SetupFromStatic, and the piece handler below passes
        // true.
        if (this.m_Character != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
            {
                menu.SetupFromStatic(this.m_Character, false);
            }, null, null, false, true, null);
        }
    }

    private void OnTokenHeroClicked()
    {
        if (this.m_Character != null)
        {
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
            {
                menu.SetupFromStatic(this.m_Character, true);
            }, null, null, false, true, null);
        }
    }
}
