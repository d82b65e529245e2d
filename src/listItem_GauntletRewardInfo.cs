/*
 * Shows one possible gauntlet reward with its quantity range and a chance banner. The first
 * Initialize resolves a concrete item into a hero card, a hero piece or an item icon. It puts
 * database amounts in place of the given range for currency and Xp items, then sets quantity and
 * chance and activates the object. The second Initialize shows a generic token or gem icon chosen
 * by rarity from the static tables at the end of the class. Hero displays either wire a Button on
 * the same object to open hero info or fall back to a hover tooltip.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class listItem_GauntletRewardInfo : MonoBehaviour
{
    [SerializeField]
    private UITintable m_MainPanel;
    [SerializeField]
    private GameObject m_ItemPanel;
    [SerializeField]
    private GameObject m_HeroPanel;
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
    private GameObject m_AlwaysBanner;
    [SerializeField]
    private GameObject m_HighBanner;
    [SerializeField]
    private GameObject m_LowBanner;
    [SerializeField]
    private Text m_BannerText;
    [SerializeField]
    private TooltipButton m_Tooltip;
    [SerializeField]
    private UIButtonBloop m_TooltipBloop;
    /// <summary>
    /// Set by both hero displays and read by the click handlers, which build a fresh Character from
    /// it on each click.
    /// </summary>
    private GSCharacter m_StaticCharacter;

    public void Initialize(GSItem item, int minQuantity, int maxQuantity, int chanceRating, bool ignoreCurrencyAttributes = false)
    {
        switch ((ItemCategory)item.category)
        {
            case ItemCategory.Unit:
                {
                    List<GSItemAttributes> attributes = DB.ItemDB.GetItemAttributes(item.ID);
                    GSCharacter character = (attributes.Count <= 0) ? null : GSCharacter.ByClassID(attributes[0].val1);
                    if (character == null)
                    {
                        Debug.LogError("listItem_GachaReward.Initialize: Cannot find the character given by unit type item \"" + item.name + "\" with id \"" + item.ID + "\".");
                        // Breaks rather than returning, so quantity, chance and activation still
                        // run after the error is logged.
                        break;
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
                        break;
                    }
                    this.InitializedHeroPiece(character);
                    break;
                }
            case ItemCategory.GiveCurrency:
                // By default a currency reward shows its database amount as both ends of the
                // range, which collapses SetQuantity to a single value. The flag keeps the
                // caller's range.
                minQuantity = (!ignoreCurrencyAttributes) ? DB.ItemDB.CurrencyAmount(item.ID) : minQuantity;
                maxQuantity = (!ignoreCurrencyAttributes) ? DB.ItemDB.CurrencyAmount(item.ID) : maxQuantity;
                this.InitializeItem(item, DB.ItemDB.CurrencySpritePath(item.ID, false));
                break;
            case ItemCategory.Xp:
                // Xp always uses the database token amount for both ends, with no override flag.
                minQuantity = DB.ItemDB.LootTokenAmount(item.ID);
                maxQuantity = DB.ItemDB.LootTokenAmount(item.ID);
                this.InitializeItem(item, item.img);
                break;
            case ItemCategory.GuildGift:
                this.InitializeItem(item, item.img);
                // Replaces the custom tooltip InitializeItem just set with a chance tooltip for
                // the gift's reward item.
                this.m_Tooltip.SetChanceTooltip("TXT_UI_Generic_Reward_Possible", GSGuildGifts.ByNameId(item.name_id).reward_item_id);
                break;
            default:
                this.InitializeItem(item, item.img);
                break;
        }
        // Quantity, chance and activation happen for every category, including the failed hero
        // lookups above.
        this.SetQuantity(minQuantity, maxQuantity);
        this.SetChance(chanceRating);
        base.gameObject.SetActive(true);
    }

    /// <summary>
    /// For rewards known only by category and rarity. Only UnitPiece and awakeGem are supported,
    /// and rarity must index the matching table: 0 to 4 for tokens, 0 to 2 for gems.
    /// </summary>
    public void Initialize(ItemCategory category, int rarity, int minQuantity, int maxQuantity, int chanceRating)
    {
        this.m_ItemPanel.SetActive(true);
        this.m_HeroPanel.SetActive(false);
        this.m_HeroPieceImage.SetActive(false);
        this.m_ItemImage.gameObject.SetActive(true);
        if (category == ItemCategory.UnitPiece)
        {
            this.m_ItemImage.SetSprite(listItem_GauntletRewardInfo.TOKEN_IMAGES_BY_RARITY[rarity], false);
            this.m_Tooltip.SetTooltip(listItem_GauntletRewardInfo.TOKEN_TOOLTIPS_BY_RARITY[rarity]);
        }
        else
        {
            if (category != ItemCategory.awakeGem)
            {
                Debug.LogError("listItem_GauntletRewardInfo.InitializeItem: Category " + category + " is not supported.");
                // Returns before quantity, chance and activation, so an unsupported category
                // leaves the object's active state unchanged.
                return;
            }
            this.m_ItemImage.SetSprite(listItem_GauntletRewardInfo.GEM_IMAGES_BY_RARITY[rarity], false);
            this.m_Tooltip.SetTooltip(listItem_GauntletRewardInfo.GEM_TOOLTIPS_BY_RARITY[rarity]);
        }
        this.m_TooltipBloop.m_TransformToBloop = this.m_ItemImage.transform;
        this.SetQuantity(minQuantity, maxQuantity);
        this.SetChance(chanceRating);
        base.gameObject.SetActive(true);
    }

    /// <summary>
    /// Example: 5 and 5 gives x5. 100 and 500 gives x100 - x500 on one line. A maximum of 10000 or
    /// more puts the second value on a new line.
    /// </summary>
    private void SetQuantity(int minQuantity, int maxQuantity)
    {
        if (minQuantity == maxQuantity)
        {
            LocUtil.AssignText(this.m_QuantityText, "x" + GameUtil.FormatNumber(minQuantity));
        }
        else if (maxQuantity < 10000)
        {
            LocUtil.AssignText(this.m_QuantityText, string.Concat(new string[]
            {
                "x",
                GameUtil.FormatNumber(minQuantity),
                " - x",
                GameUtil.FormatNumber(maxQuantity)
            }));
        }
        else
        {
            LocUtil.AssignText(this.m_QuantityText, string.Concat(new string[]
            {
                "x",
                GameUtil.FormatNumber(minQuantity),
                " - \nx",
                GameUtil.FormatNumber(maxQuantity)
            }));
        }
        this.m_QuantityText.gameObject.SetActive(true);
    }

    private void SetChance(int chanceRating)
    {
        // With no banner text assigned, the whole chance display is skipped and the banners keep
        // their current state.
        if (this.m_BannerText != null)
        {
            this.m_BannerText.gameObject.SetActive(true);
            // 0 means low and 1 means high. Any other value, negatives included, shows the always
            // banner.
            if (chanceRating == 0)
            {
                this.m_AlwaysBanner.SetActive(false);
                this.m_HighBanner.SetActive(false);
                this.m_LowBanner.SetActive(true);
                LocUtil.AssignText(this.m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_Low.ToUpper());
            }
            else if (chanceRating == 1)
            {
                this.m_AlwaysBanner.SetActive(false);
                this.m_HighBanner.SetActive(true);
                this.m_LowBanner.SetActive(false);
                LocUtil.AssignText(this.m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_High.ToUpper());
            }
            else
            {
                this.m_AlwaysBanner.SetActive(true);
                this.m_HighBanner.SetActive(false);
                this.m_LowBanner.SetActive(false);
                LocUtil.AssignText(this.m_BannerText, ScriptLocalization.TXT_SCRIPTS_Pvp_GauntletRewardChance_Always.ToUpper());
            }
        }
    }

    /// <summary>
    /// Shared icon setup for non-hero items. The tooltip image is always item.img, even when the
    /// icon sprite passed in differs.
    /// </summary>
    private void InitializeItem(GSItem item, string image)
    {
        this.m_ItemPanel.SetActive(true);
        this.m_HeroPanel.SetActive(false);
        this.m_HeroPieceImage.SetActive(false);
        this.m_ItemImage.gameObject.SetActive(true);
        this.m_ItemImage.SetSprite(image, false);
        this.m_Tooltip.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
        this.m_TooltipBloop.m_TransformToBloop = this.m_ItemImage.transform;
    }

    private void InitializedHeroPiece(GSCharacter staticCharacter)
    {
        this.m_StaticCharacter = staticCharacter;
        this.m_ItemPanel.SetActive(true);
        this.m_HeroPanel.SetActive(false);
        this.m_HeroPieceImage.SetActive(true);
        this.m_ItemImage.gameObject.SetActive(false);
        this.m_HeroImage.SetSprite(staticCharacter.image, false);
        // A Button on this object makes a click open hero info and turns the tooltip component
        // off. Without one, the tooltip shows the hero's token, titled with the display name and
        // the name joined by a space.
        Button button = this.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnHeroTokenClicked));
            this.m_Tooltip.enabled = false;
        }
        else
        {
            this.m_Tooltip.SetCustomTooltipWithHeroToken(staticCharacter.localizedDisplayName + " " + staticCharacter.localizedName, staticCharacter.localizedStory, staticCharacter.id, null);
        }
        this.m_TooltipBloop.m_TransformToBloop = this.m_HeroPieceImage.transform;
    }

    private void InitializedHeroCard(GSCharacter staticCharacter)
    {
        this.m_StaticCharacter = staticCharacter;
        this.m_ItemPanel.SetActive(false);
        this.m_HeroPanel.SetActive(true);
        this.m_HeroCard.InitializeStaticCharacter(this.m_StaticCharacter, string.Empty);
        // Same choice as for hero pieces, but the fallback tooltip shows the hero card.
        Button button = this.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnHeroButtonClicked));
            this.m_Tooltip.enabled = false;
        }
        else
        {
            this.m_Tooltip.SetCustomTooltipWithHeroCard(this.m_StaticCharacter.localizedDisplayName + " " + this.m_StaticCharacter.localizedName, this.m_StaticCharacter.localizedStory, this.m_StaticCharacter.id);
        }
        this.m_TooltipBloop.m_TransformToBloop = this.m_HeroPanel.transform;
    }

    private void OnHeroButtonClicked()
    {
        if (this.m_StaticCharacter != null)
        {
            // The Character is rebuilt on every click. The menu opens only if building it
            // succeeds.
            Character heroInfoChar = Character.FromCharacter(this.m_StaticCharacter, 0, 0, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
            if (heroInfoChar != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
                {
                    menu.SetupFromStatic(heroInfoChar, false);
                }, null, null, false, true, null);
            }
        }
    }

    private void OnHeroTokenClicked()
    {
        if (this.m_StaticCharacter != null)
        {
            Character heroInfoChar = Character.FromCharacter(this.m_StaticCharacter, 0, 0, -1, null, -1f, BattleInitChar.BossType.NotBoss, 0);
            if (heroInfoChar != null)
            {
                VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
                {
                    // Passes true here, where the card handler passes false.
                    menu.SetupFromStatic(heroInfoChar, true);
                }, null, null, false, true, null);
            }
        }
    }

    /// <summary>
    /// Indexed by rarity in the second Initialize. The token tables have five entries and the gem
    /// tables three.
    /// </summary>
    private static readonly string[] TOKEN_IMAGES_BY_RARITY = new string[] { "Ico_Token_Common", "Ico_Token_Rare", "Ico_Token_VeryRare", "Ico_Token_Epic", "Ico_Token_Legendary" };
    private static readonly string[] TOKEN_TOOLTIPS_BY_RARITY = new string[] { "CommonTokens", "RareTokens", "VeryRareTokens", "EpicTokens", "LegendaryTokens" };
    private static readonly string[] GEM_IMAGES_BY_RARITY = new string[] { "Ico_Gems_Lesser", "Ico_Gems_Giant", "Ico_Gems_Titan" };
    private static readonly string[] GEM_TOOLTIPS_BY_RARITY = new string[] { "LesserGems", "GiantGems", "TitanGems" };
}
