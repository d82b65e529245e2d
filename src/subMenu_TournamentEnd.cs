/*
 * End-of-tournament screen. Setup fills the league name, banner, icon, trophy count and chest skin
 * from the ended brawl in a server response. It then lists every participant in a scroll box and
 * scrolls to the current user. Collecting disables the button and plays the chest despawn
 * animation. PlayRewardSequence opens the reward sequence menu, passing it the same response and
 * ButtonClose. When this object is deactivated, OnDisable runs the onClose given to Setup once and
 * then clears it.
 */
using System;
using System.Collections.Generic;
using ServerObjects;
using DB;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_TournamentEnd : SubMenu, IGameMenu
{
    [SerializeField] private Text txtLeageName;
    [SerializeField] private Text txtLeagueTimeRange;
    [SerializeField] private ScrollBox2 scrollBox;
    public Button collectRewardsButton;
    public GameObject leaderboardUserPrefab;
    public SpriteSwapper leagueHeader;
    public Text rankNumberText;
    public SpriteSwapper rankImage;
    public Text trophyCountText;
    public UIAnimationSequence chestIdleAnimationSequence;
    public UIAnimationSequence chestDespawnAnimationSequence;

    /// <summary>
    /// Set by Setup and consumed by OnDisable.
    /// </summary>
    private Action onClose;
    private ServerObj_Response response;
    /// <summary>
    /// Zero-based position of the current user in the ended brawl's user list. It stays 0 if the
    /// user is absent, so the rank then shows 1.
    /// </summary>
    private int playerIndex;

    public subMenu_TournamentEnd()
    {
    }

    /// <summary>
    /// With no response or no ended brawl, onClose runs at once and the screen is neither activated
    /// nor changed.
    /// </summary>
    public void Setup(ServerObj_Response resp, Action onClose = null)
    {
        if (resp == null || resp.endedBrawl == null)
        {
            if (onClose != null)
                onClose();

            return;
        }
        collectRewardsButton.interactable = true;
        this.onClose = onClose;
        this.response = resp;
        DB.PvpDB.pvpTier curTier = DB.PvpDB.GetPVPTier(resp.endedBrawl.tier);
        txtLeageName.text = curTier.localizedName;
        var timeStart = new DateTime(0L, DateTimeKind.Utc);
        var timeEnd = new DateTime(0L, DateTimeKind.Utc);
        var timeStampStart = Convert.ToDouble(resp.endedBrawl.start);
        var timeStampEnd = Convert.ToDouble(resp.endedBrawl.end);
        var tsStart = TimeSpan.FromSeconds(timeStampStart);
        var tsEnd = TimeSpan.FromSeconds(timeStampEnd);
        timeStart = timeStart.Add(tsStart);
        timeEnd = timeEnd.Add(tsEnd);
        gameObject.SetActive(true);
        leagueHeader.SetSprite(DB.PvpDB.GetLeagueAccountBanner(resp.endedBrawl.tier));
        rankImage.SetSprite(DB.PvpDB.GetLeagueAccountIcon(resp.endedBrawl.tier));
        // "N0" groups thousands by the current culture, so 12345 shows as "12,345" in English
        // cultures.
        trophyCountText.text = BlitzHelper.currentUser.pvpTrophies.ToString("N0");

        //Chest setup
        RewardSequenceScreen.Skintype skin = RewardSequenceScreen.GetSkinForPvpTier(response.endedBrawl.tier);
        chestIdleAnimationSequence.SetSpineSkin(0, skin.ToString());
        chestIdleAnimationSequence.Play();

        // Clears earlier rows so that calling Setup again does not duplicate the list.
        scrollBox.Clear();
        List<LeaderboardUserDataEnd> data = new List<LeaderboardUserDataEnd>(resp.endedBrawl.users.Count);
        playerIndex = 0;
        // The list order is taken as the ranking. If the user is third in the list, playerIndex is
        // 2, the rank text shows "3" and the scroll box scrolls to index 2.
        for (int i = 0; i < resp.endedBrawl.users.Count; ++i)
        {
            var ldata = new LeaderboardUserDataEnd();
            ldata.user = resp.endedBrawl.users[i];
            ldata.tier = resp.endedBrawl.tier;
            ldata.index = i;
            if (resp.endedBrawl.users[i].userID ==
                 BlitzHelper.currentUser.ID)
            {
                playerIndex = i;
            }
            data.Add(ldata);

        }
        rankNumberText.text = (playerIndex+1).ToString();
        QuestManager.Instance.BrawlEnded(playerIndex);
        scrollBox.AddItems(data, leaderboardUserPrefab);
        scrollBox.ScrollToIndex(playerIndex);
    }

    public void ButtonCollectRewards()
    {
        // Setup is the only place that enables the button again.
        collectRewardsButton.interactable = false;
        chestDespawnAnimationSequence.Play();
    }

    public void PlayRewardSequence()
    {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, StartRewardSequence);
    }

    /// <summary>
    /// Callback run once the reward sequence menu is open. The skin is worked out from the tier
    /// exactly as in Setup, so the chest matches the one shown here.
    /// </summary>
    private void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
    {
        // Hide screen load after open next menu
        Singleton<LoadingManager>.Instance.HideSmallLoad();
        
        RewardSequenceScreen.Skintype skin = RewardSequenceScreen.GetSkinForPvpTier(response.endedBrawl.tier);
        // Closing the reward sequence hides this screen, and that in turn triggers onClose through
        // OnDisable.
        rewardSequenceScreen.Setup(response, skin, ButtonClose);
    }

    public void ButtonClose()
    {
        gameObject.SetActive(false);
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (onClose != null)
        {
            onClose();
            // Clearing the callback makes later disables do nothing until Setup supplies a new
            // one.
            onClose = null;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    /// <summary>
    /// Adds a single item to the response. Currency items go into curAdded, with amount and type
    /// taken from ItemDB. Every other category, including the ones listed explicitly, falls through
    /// to default and goes into itemsAdded with a quantity of 1. A null array starts empty, and
    /// each array is rebuilt through a list because arrays have a fixed size.
    /// </summary>
    void AddItemToFakeResponse(GSItem item, ServerObj_Response response)
    {

        switch (item.category)
        {
            case ItemDB.ItemCategory.CURRENCY:
                if (response.curAdded == null)
                {
                    response.curAdded = new currAddedObj[0];
                }
                List<currAddedObj> curAddedSource = new List<currAddedObj>(response.curAdded);
                currAddedObj curObj = new currAddedObj(ItemDB.CurrencyAmount(item.ID), ItemDB.CurrencyType(item.ID));
                curAddedSource.Add(curObj);
                response.curAdded = curAddedSource.ToArray();
                break;
            case ItemDB.ItemCategory.COIN:
            case ItemDB.ItemCategory.CRYSTAL:
            case ItemDB.ItemCategory.RECIPE:
            case ItemDB.ItemCategory.MATCH_1:
            case ItemDB.ItemCategory.ADVANCED_RECIPE:
            case ItemDB.ItemCategory.MATCH_2:
            case ItemDB.ItemCategory.MATCH_3:
            case ItemDB.ItemCategory.MANA_BLUE:
            case ItemDB.ItemCategory.MANA_GREEN:
            case ItemDB.ItemCategory.MANA_RED:
            case ItemDB.ItemCategory.MATERIAL:
            default:
                if (response.itemsAdded == null)
                {
                    response.itemsAdded = new itemsAddedObj[0];
                }
                List<itemsAddedObj> itemsAddedSource = new List<itemsAddedObj>(response.itemsAdded);
                itemsAddedObj itemObj = new itemsAddedObj(item.ID, 1);
                itemsAddedSource.Add(itemObj);
                response.itemsAdded = itemsAddedSource.ToArray();
                break;
        }
    }
}
