using System.Collections.Generic;
using Core;
using DB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// League chest preview that groups the possible rewards by category and rarity and labels each
/// group low chance, high chance or guaranteed.
/// </summary>
public partial class submenu_GauntletInfo : SubMenu, IGameMenu
{
    private static readonly string LOW_HIGH_CHANCE_CUTOFF_PROPERTY = "pvp chest preview low threshold";

    private int m_CategoryCount = -1;
    private int m_CurrentLeague = -1;
    
    [SerializeField] private listItem_LeagueHeader m_LeagueHeader;
    [SerializeField] private SpriteSwapper m_LeagueChest;
    [SerializeField] private GameObject m_GauntletRewardsLowerRow;
    [SerializeField] private UnityEngine.UI.Button m_LeftButton;
    [SerializeField] private UnityEngine.UI.Button m_RightButton;
    [SerializeField] private listItem_GauntletRewardInfo[] m_GauntletRewards = new listItem_GauntletRewardInfo[0];
    
    public Text m_ResetTimerText;
    
    public void Open()
    {
		// Uses the cached brawl if present; if not, it is fetched and Setup runs as the callback.
		if(Singleton<BrawlManager>.Instance.GetBrawlCache() == null)
		{
			Singleton<BrawlManager>.Instance.GetBrawl(Setup);
		}
		else
		{
			Setup(Singleton<BrawlManager>.Instance.GetBrawlCache());
		}
    }

    public void ButtonLeft()
    {
        DisplayInfoForLeague(m_CurrentLeague - 1);
    }
    
    public void ButtonRight()
    {
        DisplayInfoForLeague(m_CurrentLeague + 1);
    }

    public void ButtonClose()
    {
        ZoopAnimation.StartZoop(gameObject, false, null);
    }

    /// <summary>
    /// Size of the category axis: the highest ItemCategory value plus one, so enums with gaps still
    /// index safely. Computed once and cached.
    /// </summary>
    private int GetCategoryCount()
    {
        if (m_CategoryCount < 0)
        {
            ItemCategory[] allCategories = (ItemCategory[]) System.Enum.GetValues(typeof (ItemCategory));
            for (int i = 0; i < allCategories.Length; ++i)
            {
                m_CategoryCount = Mathf.Max((int) allCategories[i] + 1, m_CategoryCount);
            }
        }

        return m_CategoryCount;
    }

    private void Setup(Brawl currentBrawl)
    {
        if (currentBrawl == null) return;

        DisplayInfoForLeague(currentBrawl.tier);
    }

    private void DisplayInfoForLeague(int league)
    {
        m_CurrentLeague = league;

        // Arrows show only where a neighbouring tier exists, so ButtonLeft and ButtonRight never
        // step off the known leagues.
        m_LeftButton.gameObject.SetActive(DB.PvpDB.GetPVPTier(m_CurrentLeague - 1) != null);
        m_RightButton.gameObject.SetActive(DB.PvpDB.GetPVPTier(m_CurrentLeague + 1) != null);
        
        List<GSPVPKillsReward> chest = GSPVPKillsReward.ChestsByLeague(league);
        // Returns before the open animation, so an unknown league never shows the menu.
        if (chest.Count <= 0)
        {
            Debug.LogError("submenu_GauntletInfo.DisplayInfo: Cannot find rewards for league \"" + league + "\".");
            return;
        }

        if (!gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(gameObject, true, null);
        }

        m_LeagueHeader.Setup(league);
        m_LeagueChest.SetSprite(PvpDB.GetLeagueChest(league));

        List<RewardNode> rewardList = GenerateRewardList(chest);
        int rewardCount = rewardList.Count;

        //Do this instead of creating generic listItems so we can keep a floating viewport above the chest.
        //  It will jump otherwise when you spawn generics in asynchronously.
        for (int i = 0; i < m_GauntletRewards.Length; ++i)
        {
            if (i >= rewardList.Count)
            {
                //We have reached the end of the list. Hide all remaining items.
                m_GauntletRewards[i].gameObject.SetActive(false);
                continue;
            }

            if (rewardList[i].m_Category == ItemCategory.GiveCurrency || rewardList[i].m_Category == ItemCategory.Xp)
            {
                //Specific currency like crystals of gold
                m_GauntletRewards[i].Initialize(rewardList[i].m_Items[0], rewardList[i].m_MinQuantity,
                    rewardList[i].m_MaxQuantity, rewardList[i].m_ChanceRating);
            }
            else if (rewardList[i].m_Category == ItemCategory.UnitPiece || rewardList[i].m_Category == ItemCategory.awakeGem ||
                     rewardList[i].m_Category ==  ItemCategory.GuildGift)
            {
                //Item is tokens or gems, so show item icon
                m_GauntletRewards[i].Initialize(rewardList[i].m_Category, rewardList[i].m_Rarity, rewardList[i].m_MinQuantity,
                    rewardList[i].m_MaxQuantity, rewardList[i].m_ChanceRating);
            }
            else
            {
                //If this is used, add the item category to the other else-if conditions.
                Debug.LogError("submenu_GauntletInfo.DisplayInfoForLeague: Category " + rewardList[i].m_Category + " is not supported.");
                // Unsupported rows are left active with their old content but do not count toward
                // the lower-row check.
                --rewardCount;
            }
        }
        
        //Show the second row of GauntletRewardInfo only if we actually have over a certain number of rewards
        m_GauntletRewardsLowerRow.SetActive(rewardCount > m_GauntletRewards.Length / 2);
    }

    private List<RewardNode> GenerateRewardList(List<GSPVPKillsReward> chestRewards)
    {
        float lowChanceChanceCutoff = GSProperties.ByIdAsFloat(LOW_HIGH_CHANCE_CUTOFF_PROPERTY);

        //Grabs the chance and value of each QC item in the chest (chests can only have 1 item anyway)
        List<CraftingDB.QuantityChanceItem> chestQCList = CraftingDB.FlattenItemQC(chestRewards[0].itemID);

        //Divide the list into RewardNodes, to sort our extracted data.
        List<RewardNode> gauntletRewardsList = new List<RewardNode>(10);

        //Develop double array for matrix coordinate lookups. Category on X, Rarity on Y.
        RewardNode[,] coordinates = new RewardNode[GetCategoryCount(), GSCharacter.rarityNames.Count];

        //Display grand total for all QC items for each row
        for (int i = 0; i < chestQCList.Count; ++i)
        {
            int category = chestQCList[i].item.category;
            int rarity = chestQCList[i].item.rarity;

            //Unit tokens and currency items need to do this to combine into a single row
            if (category == (int) ItemCategory.UnitPiece)
            {
                GSCharacter token = GSCharacter.ByTokenID(chestQCList[i].item.ID);
                if (token != null)
                {
                    // Tokens are grouped by hero rarity shifted to zero-based. A token with no
                    // matching hero keeps its item rarity.
                    rarity = token.rarity - 1;
                }
            }
            else if (category == (int)ItemCategory.GiveCurrency)
            {
                // Currency items are grouped by currency type stored in the rarity slot, so each
                // currency gets its own row.
                rarity = ItemDB.CurrencyType(chestQCList[i].item.ID);
            }

            //Lazy initialize the RewardNode in the lookup array. ONLY for existing Category & Rarity combos
            if (coordinates[category, rarity] == null)
            {
                coordinates[category, rarity] = new RewardNode();
                gauntletRewardsList.Add(coordinates[category, rarity]);
            }

            //Combine for display
            coordinates[category, rarity].m_Category = (ItemCategory) category;
            coordinates[category, rarity].m_Rarity = rarity;
            // Chances in one group are summed. Example: 0.3 and 0.25 give 0.55, which is then
            // rated against the cutoff.
            coordinates[category, rarity].m_Chance += chestQCList[i].chance;
            coordinates[category, rarity].m_MinQuantity = Mathf.Min(chestQCList[i].minQuantity, coordinates[category, rarity].m_MinQuantity);
            coordinates[category, rarity].m_MaxQuantity = Mathf.Max(chestQCList[i].maxQuantity, coordinates[category, rarity].m_MaxQuantity);
            coordinates[category, rarity].m_Items.Add(chestQCList[i].item);

            //Set "low" or "high chance" status
            if (coordinates[category, rarity].m_Chance <= lowChanceChanceCutoff)
            {
                coordinates[category, rarity].m_ChanceRating = (int) ChanceRating.LOW;
            }
            else if (coordinates[category, rarity].m_Chance < 1.0f - Core.Util.EPSILON)
            {
                coordinates[category, rarity].m_ChanceRating = (int) ChanceRating.HIGH;
            }
            else
            {
                coordinates[category, rarity].m_ChanceRating = (int) ChanceRating.GUARANTEED;
            }
        }

        gauntletRewardsList.Sort();
        return gauntletRewardsList;
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
        }
    }

    private class RewardNode : System.IComparable<RewardNode>
    {
        public ItemCategory m_Category;
        public int m_Rarity = -1;
        public float m_Chance;
        public int m_ChanceRating;
        /// <summary>
        /// Starts at int.MaxValue so the first Min call takes the item's own quantity.
        /// </summary>
        public int m_MinQuantity = int.MaxValue;
        public int m_MaxQuantity;
        public List<GSItem> m_Items = new List<GSItem>();

        public int CompareTo(RewardNode other)
        {
            if (other == null)
            {
                // Null sorts after every node.
                return -1;
            }

            int compareValue = 0;

            if (m_ChanceRating != other.m_ChanceRating)
            {
                // Reversed comparison, so higher ratings come first, then lower categories, then
                // lower rarities.
                compareValue = other.m_ChanceRating.CompareTo(m_ChanceRating);
            }
            else if (m_Category != other.m_Category)
            {
                compareValue = m_Category.CompareTo(other.m_Category);
            }
            else if (m_Rarity != other.m_Rarity)
            {
                compareValue = m_Rarity.CompareTo(other.m_Rarity);
            }

            return compareValue;
        }
    }
}
