/*
 * Drives a guild donation popup where the player gives character tokens, one per press or
 * repeatedly while the button is held, and earns coins for each token. Init builds the scrolling
 * grid once from GetUnits, MoveDonator places a donate panel over the chosen row, and Donate
 * counts tokens locally in m_CurrentDonations while it animates coins and the token bar. Update
 * batches those counts and sends them through SendDonation once the button is released and a
 * five-second countdown has run out. Changing character, scrolling, closing the panel or disabling
 * the object sends them sooner. The server reply updates the guild menu's points, chests, titan
 * level and XP, and a titan level-up is kept for an explosion played on close.
 */
using System.Collections.Generic;
using Core.UI;
using DG.Tweening;
using I2.Loc;
using Spine.Unity;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class DonationsPopup : MonoBehaviour
{
    /// <summary>
    /// Pairs a static character with the number of its token items the user holds, plus the user's
    /// owned Character when there is one; GetUnits builds these and CreateGridList turns them into
    /// scroll-box rows.
    /// </summary>
    public class CharacterCount
    {
        public GSCharacter character;
        public int count;
        public Character characterInstance;

        public CharacterCount(GSCharacter chara, int amount)
        {
            character = chara;
            count = amount;
        }
    }

    [SerializeField] private GameObject m_Window;
    [SerializeField] private ScrollBox2 m_ScrollBox;
    [SerializeField] private RectTransform m_DonatePanelParent;
    [SerializeField] private GameObject m_EntryPrefab;
    [SerializeField] private GameObject m_DonatePanel;
    [SerializeField] private SpriteSwapper m_HeroImage;
    [SerializeField] private ButtonBehaviour m_DonateButton;
    [SerializeField] private Image m_TokenProgress;
    [SerializeField] private Text m_TokenCount;
    [SerializeField] private Image m_CoinAnchor;
    [SerializeField] private Text m_Coins;
    [SerializeField] private UIColorAnimationHandler m_CoinAnim;
    [SerializeField] private Text m_DonationCoinRewardText;
    /// <summary>
    /// Seconds the "+N" coin reward text stays up after a donation before Update plays its zoop on
    /// it.
    /// </summary>
    [SerializeField] private float m_DonationCoinRewardDuration = 2.0f;



    private WaitForSeconds m_Wait = new WaitForSeconds(0.6f);
    /// <summary>
    /// Countdown for the reward text; null means no countdown is running.
    /// </summary>
    private float? m_DonationCoinTimer;
    private ServerObjects.DonationBonus m_DonationBonus;
    /// <summary>
    /// Coin total shown in the popup; it is read from CurrencyManager on Open and then raised only
    /// as coin icons land in UpdateCurrency.
    /// </summary>
    private float m_CoinCount;
    /// <summary>
    /// Per-icon coin amounts queued by Donate and popped one at a time by UpdateCurrency, so the
    /// shown total climbs as each icon arrives.
    /// </summary>
    private List<float> m_CoinCollections = new List<float>();
    private bool m_DonateHeld;
    private float m_DonateButtonTimer;
    private bool m_Inited;
    /// <summary>
    /// Tokens donated locally but not yet sent; SendDonation sends them in one message and sets
    /// this back to 0.
    /// </summary>
    private int m_CurrentDonations;
    /// <summary>
    /// Tokens still available for the selected character after pending donations; DonateHeld only
    /// donates while this is above 0.
    /// </summary>
    private int m_CurrentTotal;
    private int m_SelectedClassID;
    private const float kTOKENS_PER_SECOND = 10.0f;
    /// <summary>
    /// Seconds left before Update may send pending donations; every Donate resets it to 5, and it
    /// only counts down while the button is not held.
    /// </summary>
    private float m_TimeToSend;
    /// <summary>
    /// Set while a send started by Update is in flight; it blocks Close, Scrolling and further
    /// sends from Update until the server callback clears it.
    /// </summary>
    private bool waitingForServerResponse = false;
    /// <summary>
    /// Set by the server callback when the titan's level changed, so that Close or CloseDonate
    /// plays the guild menu's level-up explosion once.
    /// </summary>
    private bool titanLevelledUp = false;

    private void Awake()
    {
        // The reward text starts hidden; Donate shows it.
        m_DonationCoinRewardText.gameObject.SetActive(false);
    }

    private void Open()
    {
        m_Window.SetActive(true);

        // Coins are held as a float so the per-icon shares from Donate can be fractional; the
        // label shows the truncated whole number.
        m_CoinCount = CurrencyManager.getCurrency((int)LocalUser.UserResoureType.coins);
        m_Coins.text = ((long)m_CoinCount).ToString();
    }

    public void Close()
    {
        // Closing is refused while a send from Update is awaiting its server reply.
        if (waitingForServerResponse)
        {
            return;
        }

        if (titanLevelledUp)
        {
            menu_Guild guildMenu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
            if (guildMenu != null)
            {
                guildMenu.PlayLevelUpExplosion();
            }
            titanLevelledUp = false;
        }

        m_Window.SetActive(false);
        // Deactivating the object runs OnDisable, which sends any donations still pending.
        this.gameObject.SetActive(false);

        CurrencyExplosionManager.Get().PurgeIcons();
    }



    public void Update()
    {
        // While the button is held, DonateHeld is called again roughly every 0.1 seconds, donating
        // one more token each time.
        if (m_DonateHeld)
        {
            m_DonateButtonTimer += Time.deltaTime;
            if (m_DonateButtonTimer > 0.1f)
            {
                m_DonateButtonTimer = 0.0f;
                DonateHeld();
            }
        }
        else
        {
            // After release, pending donations go out once the five-second countdown from the last
            // Donate has elapsed and no send is in flight.
            if (m_CurrentDonations > 0 && m_TimeToSend <= 0 && waitingForServerResponse == false)
            {
                waitingForServerResponse = true;
                SendDonation(false);
                // SendDonation leaves the count above 0 only when it found no selected row and
                // sent nothing, so the flag is cleared to let a later frame retry.
                if (m_CurrentDonations > 0)
                {
                    waitingForServerResponse = false;
                }
            }
            else
            {
                m_TimeToSend -= Time.deltaTime;
            }
        }

        if (m_DonationCoinTimer != null)
        {
            // Clamped at 0; when it reaches 0 the countdown ends and the reward text gets its zoop
            // animation.
            m_DonationCoinTimer = Mathf.Max(0, m_DonationCoinTimer.Value - Time.deltaTime);
            if (m_DonationCoinTimer != null && m_DonationCoinTimer <= 0.0f)
            {
                m_DonationCoinTimer = null;
                ZoopAnimation.StartZoop(m_DonationCoinRewardText.gameObject);
            }
        }
    }

    /// <summary>
    /// Collects one entry per token item for visible static characters whose token the user holds,
    /// keyed by tokenItemID, so the first character found for a token wins. Owned units then attach
    /// their Character instance, and units with no token entry at all are added with count 0. A
    /// unit whose token the user holds but whose static character is not visible is left out. The
    /// list is sorted by count, highest first, and the bonus entry goes to index 0: counts 3, 10, 0
    /// plus a bonus character give bonus, 10, 3, 0.
    /// </summary>
    public List<CharacterCount> GetUnits()
    {
        Dictionary<int, CharacterCount> unique = new Dictionary<int, CharacterCount>();
        CharacterCount countedData = null;
        foreach (GSCharacter c in GSStaticData<GSCharacter>.data.Values)
        {
            if (c.visible == false)
            {
                continue;
            }

            if (BlitzHelper.currentUser.items.ContainsKey(c.tokenItemID))
            {
                int count = BlitzHelper.currentUser.items[c.tokenItemID];

                if (m_DonationBonus != null && c.tokenItemID == m_DonationBonus.itemID)
                {
                    countedData = new CharacterCount(c, count);
                }
                else if (!unique.ContainsKey(c.tokenItemID))
                {
                    unique.Add(c.tokenItemID, new CharacterCount(c, count));
                }
            }
        }

        foreach (Character c in BlitzHelper.currentUser.units.Values)
        {
            if (m_DonationBonus != null && c.tokenItemID == m_DonationBonus.itemID)
            {
                // An owned bonus unit replaces any bonus entry from the token pass; the new entry
                // has count 0 and the instance attached.
                countedData = new CharacterCount(c, 0);
                countedData.characterInstance = c;
            }
            else
            {
                if (!BlitzHelper.currentUser.items.ContainsKey(c.tokenItemID) && !unique.ContainsKey(c.tokenItemID))
                {
                    unique.Add(c.tokenItemID, new CharacterCount(c, 0));
                }
                CharacterCount count;
                if (unique.TryGetValue(c.tokenItemID, out count))
                {
                    count.characterInstance = c;
                }
            }
        }

        List<CharacterCount> dataList = new List<CharacterCount>(unique.Values);
        dataList.Sort((x, y) => { return y.count.CompareTo(x.count); });

        if (countedData != null)
        {
            dataList.Insert(0, countedData);
        }

        return dataList;
    }

    private void CreateGridList()
    {
        // Sends pending donations and hides the panel before the rows are built.
        CloseDonate();

        List<CharacterCount> dataList = GetUnits();
        List<DonationItemData> data = new List<DonationItemData>();
        for (int i = 0; i < dataList.Count; ++i)
        {
            // Flags rows whose token matches the current donation bonus.
            bool sameAsBonus = m_DonationBonus != null && dataList[i].character.tokenItemID == m_DonationBonus.itemID;
            data.Add(new DonationItemData(dataList[i].character, this, dataList[i].characterInstance, sameAsBonus));
        }
        m_ScrollBox.AddItems(data, m_EntryPrefab, false);
    }

    public void ChangeSort(string affinity = null)
    {
        CloseDonate();
        // A null or empty affinity removes the filter; otherwise only rows whose static character
        // has exactly that affinity stay.
        if (string.IsNullOrEmpty(affinity))
        {
            m_ScrollBox.ClearFilter();
        }
        else
        {
            m_ScrollBox.ApplyFilter((ScrollBox2DataSource data) => { return DataIsValidForAffinity(data, affinity); });
        }
    }

    private bool DataIsValidForAffinity(ScrollBox2DataSource dataSource, string affinity)
    {
        // Rows of any other data type never pass the filter.
        var unit = (dataSource as DonationItemData);
        if (unit != null)
        {
            return unit.StaticCharacter.affinity == affinity;
        }
        return false;
    }

    /// <summary>
    /// Stores the bonus and shows the popup, or returns false before opening it if no entry prefab
    /// is assigned. The grid is built only on the first successful call; later calls keep the
    /// existing rows, which carry the bonus flags from that first build.
    /// </summary>
    public bool Init(ServerObjects.DonationBonus bonus)
    {
        m_DonationBonus = bonus;
        m_Window.SetActive(false);
        this.gameObject.SetActive(true);

        m_DonatePanel.SetActive(false);

        if (m_EntryPrefab == null)
        {
            return false;
        }

        m_Coins.text = ((long)m_CoinCount).ToString();

        Open();

        if (!m_Inited)
        {
            CreateGridList();
        }

        m_Inited = true;

        // Hides the template object once rows have been created from it.
        m_EntryPrefab.SetActive(false);

        return true;
    }

    /// <summary>
    /// Selects the character with classID and anchors the donate panel on its row. Donations
    /// pending for the previous selection are sent first with reinit, so that row refreshes.
    /// m_CurrentTotal stays 0 if the row is not found, which keeps DonateHeld from donating;
    /// otherwise it ends as the user's token count for the new character.
    /// </summary>
    public void MoveDonator(int classID)
    {
        m_CurrentTotal = 0;
        SendDonation(true);
        m_DonatePanel.SetActive(false);
        m_SelectedClassID = classID;
        var listItem = m_ScrollBox.FindListItem<DonationListItem>((DonationListItem match) => { return match.Character.classID == m_SelectedClassID; });
        if (listItem == null)
        {
            return;
        }
        // SetParent keeps world position by default, so parenting to the row, zeroing the local
        // position and reparenting leaves the panel over the row but under m_DonatePanelParent.
        m_DonatePanel.transform.SetParent(listItem.transform);
        m_DonatePanel.transform.localPosition = Vector3.zero;
        m_DonatePanel.transform.SetParent(m_DonatePanelParent);

        string image = listItem.Character.image;
        m_HeroImage.SetSprite(image);

        float current = 0;
        // A missing or non-positive token count leaves the button disabled and greyed.
        if (BlitzHelper.currentUser.items.ContainsKey(listItem.Character.tokenItemID) && BlitzHelper.currentUser.items[listItem.Character.tokenItemID] > 0)
        {
            current = BlitzHelper.currentUser.items[listItem.Character.tokenItemID];
        }

        m_DonateButton.enabled = current > 0;
        UIDesaturater.SetDesaturated(m_DonateButton.image.gameObject, current <= 0);

        m_TokenProgress.fillAmount = listItem.Fill;
        m_TokenCount.text = listItem.Readout;
        m_DonatePanel.SetActive(true);

        m_DonationCoinRewardText.gameObject.SetActive(false);
        m_DonationCoinTimer = null;
        m_CurrentTotal = (int)current;
    }

    public void Donate()
    {
        // delay the server call. 
        m_TimeToSend = 5.0f;

        // Data for the selected row; the whole donation is skipped if it is not in the scroll box.
        var listItem = m_ScrollBox.Find<DonationItemData>((DonationItemData match) => { return match.StaticCharacter.classID == m_SelectedClassID; });
        if (listItem == null)
        {
            return;
        }

        // Characters the user does not own count as rank 1; rank-up costs are looked up with the
        // rank capped at 5.
        int rank = listItem.CharacterInstance != null ? listItem.CharacterInstance.rank : 1;
        var rankup = GSCharacterRankUp.GetRankUpCosts(listItem.StaticCharacter.id, listItem.StaticCharacter.rarity, Mathf.Min(rank, 5));

        // The pending count never goes past the number of tokens the user holds.
        if (BlitzHelper.currentUser.items.ContainsKey(listItem.StaticCharacter.tokenItemID) &&
            m_CurrentDonations < BlitzHelper.currentUser.items[listItem.StaticCharacter.tokenItemID])
        {
            ++m_CurrentDonations;
            Debug.Log("Donate() m_CurrentDonations = " + m_CurrentDonations + " max = " + BlitzHelper.currentUser.items[listItem.StaticCharacter.tokenItemID]);
        }

        // give coins
        GSGuildDonation donation = GSGuildDonation.ByRarity(listItem.StaticCharacter.rarity);
        // Tokens of the donation-bonus character pay double, so a coinReward of 50 shows +100.
        int bonusModifier = 1;
        if (m_DonationBonus != null && listItem.StaticCharacter.tokenItemID == m_DonationBonus.itemID)
        {
            bonusModifier = 2;
        }
        float donationRewarded = donation.coinReward * bonusModifier;

        m_DonationCoinRewardText.text = "+" + GameUtil.FormatNumber(Mathf.RoundToInt(donationRewarded));
        if (m_DonationCoinRewardText.gameObject.activeSelf)
        {
            m_DonationCoinRewardText.gameObject.SetActive(false);
        }
        ZoopAnimation.StartZoop(m_DonationCoinRewardText.gameObject, true);
        m_DonationCoinTimer = m_DonationCoinRewardDuration;

        // fly up to the coin icon in the top
        int numIcons = 15 / (6 - listItem.StaticCharacter.rarity);
        // Devices reporting under 1536 MB of system memory get a single icon.
        if (SystemInfo.systemMemorySize < 1536)
        {
            numIcons = 1;
        }
        // The icon count uses integer division, so rarity 1 gives 15/5 = 3 icons, rarity 3 gives 5
        // and rarity 5 gives 15. The reward is split evenly across them: a reward of 100 over 5
        // icons queues 20 per icon.
        donationRewarded /= numIcons;

        for (int i = 0; i < numIcons; ++i)
        {
            m_CoinCollections.Add(donationRewarded);
        }

        var donationListItem = m_ScrollBox.FindListItem<DonationListItem>((DonationListItem match) => { return match.Character.classID == m_SelectedClassID; });
        if (donationListItem == null)
        {
            return;
        }

        // Each icon that reaches the coin anchor calls UpdateCurrency, which adds one queued share
        // to the shown total.
        CurrencyExplosionManager.Get().SpawnCurrencyExplosion(donationListItem.ImageTrans(), m_CoinAnchor.rectTransform, m_CoinAnchor.sprite, numIcons, UpdateCurrency);

        // fill bar
        float fill = 0;
        // The remaining count is held tokens minus pending donations, and fill is its share of the
        // next rank-up cost: 12 held, 3 pending and a cost of 20 give 9 and 0.45.
        float count = 0;
        if (BlitzHelper.currentUser.items.ContainsKey(listItem.StaticCharacter.tokenItemID) && BlitzHelper.currentUser.items[listItem.StaticCharacter.tokenItemID] > 0)
        {
            count = BlitzHelper.currentUser.items[listItem.StaticCharacter.tokenItemID] - m_CurrentDonations;
            fill = Mathf.Clamp(count / rankup.tokenQuantity, 0, 1);
            count = Mathf.Min(BlitzHelper.currentUser.items[listItem.StaticCharacter.tokenItemID], count);
        }

        // Rows below rank 6 show the remaining count over the cost; at rank 6 and above only the
        // count shows, and the bar is full whenever any tokens remain.
        if (listItem.Rank < 6)
        {
            m_TokenProgress.fillAmount = fill;
            m_TokenCount.text = "<color=#fff985>" + count + " </color><size=20>/ " + rankup.tokenQuantity + " </size>";
        }
        else
        {
            m_TokenProgress.fillAmount = count > 0 ? 1 : 0;
            m_TokenCount.text = "<color=#fff985>" + count + " </color>";
        }

        UIDesaturater.SetDesaturated(m_DonateButton.image.gameObject, count <= 0);
        m_DonateButton.enabled = count > 0;

        donationListItem.ChangeFill(m_CurrentDonations);
        // This is the value DonateHeld checks, so holding stops once no tokens remain.
        m_CurrentTotal = (int)count;
    }

    /// <summary>
    /// Entry point for a press: it marks the button as held so Update keeps repeating this call,
    /// and it resets the repeat timer.
    /// </summary>
    public void DonateHeld()
    {
        m_DonateHeld = true;
        m_DonateButtonTimer = 0.0f;
        if (m_CurrentTotal > 0)
        {
            Donate();
        }
    }

    public void DonateReleased()
    {
        m_DonateHeld = false;
    }

    /// <summary>
    /// Pops the most recently queued share; a call with an empty queue changes nothing.
    /// </summary>
    public void UpdateCurrency()
    {
        if (m_CoinCollections.Count > 0)
        {
            m_CoinCount += m_CoinCollections[m_CoinCollections.Count - 1];
            m_CoinCollections.RemoveAt(m_CoinCollections.Count - 1);
            m_Coins.text = ((long)m_CoinCount).ToString();
            m_CoinAnim.PlayAnimation();
        }
    }

    /// <summary>
    /// Sends pending donations with a row refresh, hides the panel, and plays a level-up explosion
    /// recorded by an earlier reply. A reply still in flight can set the flag again, and Close then
    /// handles it.
    /// </summary>
    public void CloseDonate()
    {
        SendDonation(true);

        m_DonatePanel.SetActive(false);

        if (titanLevelledUp)
        {
            menu_Guild guildMenu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
            if (guildMenu != null)
            {
                guildMenu.PlayLevelUpExplosion();
            }
            titanLevelledUp = false;
        }
    }

    /// <summary>
    /// Sends all pending tokens for the selected row's token item to the guild's current titan in
    /// one message, and zeroes the count right away, before the reply arrives. When no row matches,
    /// nothing is sent and the count is kept. reinit makes the callback rebuild that row after the
    /// reply.
    /// </summary>
    private void SendDonation(bool reinit)
    {
        if (m_CurrentDonations > 0)
        {
            var donationListItem = m_ScrollBox.FindListItem<DonationListItem>((DonationListItem match) => { return match.Character.classID == m_SelectedClassID; });
            if (donationListItem == null)
            {
                Debug.LogWarningFormat("Couldn't find donation item data at with classID {0}", m_SelectedClassID);
                return;
            }
            ServerManager.Instance.SendMSG_DonateTokens(donationListItem.Character.tokenItemID, m_CurrentDonations, BlitzHelper.currentUser.guild.guildInfo.guildTitanID,
                (ServerObjects.ServerObj_Response response) =>
                {
                    if (response.donationData != null)
                    {
                        menu_Guild guildMenu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
                        // Points are added to the guild menu's cache, and a reported chest is
                        // handed to the guild manager as an unopened chest.
                        guildMenu.cachedDonationPoints += response.donationData.points;
                        if (response.donationData.chestAdded)
                        {
                            ServerObjects.GuildUnopenedChest newChest = new ServerObjects.GuildUnopenedChest();
                            newChest.titanID = response.donationData.chestTitanID;
                            newChest.titanExp = response.donationData.chestTitanExp;
                            GuildManager.Instance.AddChest(newChest);
                        }

                        // A level that differs from the cached one is stored and shown, the points
                        // bar gets its level-up flag, and titanLevelledUp defers the explosion to
                        // Close or CloseDonate.
                        if (BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl != response.donationData.titan.level)
                        {
                            BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl = response.donationData.titan.level;
                            guildMenu.titanLevelText.text = "Lv " + response.donationData.titan.level;
                            guildMenu.UpdatePointsBar(response.donationData.titan.level, response.donationData.points, true, false);

                            titanLevelledUp = true;

                            menu_Guild.SetTitanBonusText(guildMenu.titanBonusText, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);

                        }
                        else
                        {
                            guildMenu.UpdatePointsBar(response.donationData.titan.level, response.donationData.points, false, false);
                        }

                        guildMenu.SetTitanXPBar(response.donationData.titan.level, response.donationData.titan.exp);
                        AnalyticsManager.Instance.GuildDonate(response.donationData);
                    }
                    if (reinit)
                    {
                        donationListItem.ReInit(donationListItem.Character, m_DonationBonus != null && donationListItem.Character.tokenItemID == m_DonationBonus.itemID);
                    }

                    // Redraws the coin label from the local total and clears the in-flight flag
                    // that Update set.
                    m_Coins.text = ((long)m_CoinCount).ToString();
                    waitingForServerResponse = false;
                });
            m_CurrentDonations = 0;
        }
    }

    public void Scrolling()
    {
        // Any touch, or a held left mouse button, while the list scrolls closes the donate panel
        // unless a send is awaiting its reply.
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            if (waitingForServerResponse == false)
            {
                CloseDonate();
            }
        }
    }

    /// <summary>
    /// Sends whatever is still pending, without a row refresh, when the popup is hidden or
    /// destroyed, and clears the selection's remaining count.
    /// </summary>
    void OnDisable()
    {
        SendDonation(false);
        m_CurrentTotal = 0;
    }
}
