/*
 * Shows one guild titan in a list, either as a plain choice through ChooseTitan or with the
 * guild's unlock state through SelectTitan, as picked by Initialize. For a titan missing from the
 * guild's titan list it shows a coin price and greys the unlock button when the user cannot pay.
 * It checks this again on every currency update until the titan is unlocked or the item is
 * disabled. UnlockTitan asks GuildManager to unlock the titan and, on success, adds it to the
 * cached list and swaps the buttons.
 */
using UnityEngine;
using DG.Tweening;
using UI;
using System.Linq;
using UnityEngine.UI;
using Spine.Unity;

public class GodListItem : MonoBehaviour {

    [SerializeField]
    public SpriteSwapper titanProperty;
    [SerializeField]
    public Text bonusTitanText;
    [SerializeField]
    public Text levelText;
    [SerializeField]
    public Text costText;

    [SerializeField]
    public GameObject chooseButton;
    [SerializeField]
    public GameObject selectedButton;
    [SerializeField]
    public GameObject switchButton;
    [SerializeField]
    public GameObject unlockButton;
    [SerializeField]
    public GameObject lockImage;
    [SerializeField]
    public SkeletonGraphic unlockAnimation;

    public enum State
    {
        chooseTitan, selectTitan
    }

    /// <summary>
    /// Class ID of the titan, which must be set before Initialize; it keys the guild's titan list
    /// and the static character lookup.
    /// </summary>
    public int titanId;
    /// <summary>
    /// Unlock price row; it is set only on the locked path of SelectTitan, and CurrencyUpdated does
    /// nothing while it is null.
    /// </summary>
    GSGuildTitan titanCost;
    bool titanLocked = false;
    int currentCost;
    private int currentSelected;
    
    public void Initialize(int currentSelected, State type = State.chooseTitan)
    {
        this.currentSelected = currentSelected;
        // Subscribes to currency changes so the unlock button follows the coin balance; OnDisable
        // and a successful unlock unsubscribe.
        CurrencyManager.OnCurrencyUpdate += CurrencyUpdated;
        switch (type)
        {
            case State.chooseTitan:
                ChooseTitan();
                break;
            case State.selectTitan:
                SelectTitan();
                break;
        }
    }

    public void SelectTitan()
    {

        if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null)
        {

            if (BlitzHelper.currentUser.guild.guildInfo.titanList != null && BlitzHelper.currentUser.guild.guildInfo.titanList.Count > 0 && BlitzHelper.currentUser.guild.guildInfo.titanList.ContainsKey(titanId))
            {
                // The entry is found by its titanID field rather than by the dictionary key.
                ServerObjects.TitanListData data = BlitzHelper.currentUser.guild.guildInfo.titanList.Values.Where(x => x.titanID == titanId).FirstOrDefault();
                // An unlocked titan shows the selected marker when it is already the current
                // choice, and a switch button otherwise.
                if (currentSelected == titanId)
                {
                    selectedButton.SetActive(true);
                }
                else
                {
                    selectedButton.SetActive(false);
                    switchButton.SetActive(true);
                }
                menu_Guild.SetTitanBonusText(bonusTitanText, data.titanID, data.level);
                levelText.text = "Lv " + data.level;

            }
            else
            {
                menu_Guild.SetTitanBonusText(bonusTitanText, titanId);
                lockImage.SetActive(true);
                levelText.text = "Lv 1";
                titanCost = GSGuildTitan.ByID(titanId);
                if (titanCost != null)
                {
                    currentCost = (int)titanCost.unlock_cost_coins;
                    costText.text = currentCost.ToString();
                    // The price check passes false here; UnlockTitan repeats it with true when the
                    // titan is still locked.
                    titanLocked = !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, currentCost, false);
                    UIDesaturater.SetDesaturated(unlockButton, titanLocked);

                    unlockButton.SetActive(true);
                }
            }
        }
        else
        {
            levelText.text = "Lv 1";
            menu_Guild.SetTitanBonusText(bonusTitanText, titanId);
        }

        

        // Missing static data hides the affinity, bonus and level texts.
        GSCharacter character = GSCharacter.ByClassID(titanId);
        if (character != null)
        {
            if (titanProperty != null)
            {
                titanProperty.SetSprite(character.affinityImage);
            }
        }
        else
        {
            titanProperty.gameObject.SetActive(false);
            bonusTitanText.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
        }
    }
    
    public void ChooseTitan()
    {

        GSCharacter character = GSCharacter.ByClassID(titanId);
        if (character != null)
        {
            if (titanProperty != null)
            {
                titanProperty.SetSprite(character.affinityImage);
            }
        }
        else
        {
            titanProperty.gameObject.SetActive(false);
            bonusTitanText.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
        }

        levelText.text = "Lv 1";
        menu_Guild.SetTitanBonusText(bonusTitanText, titanId);
        chooseButton.SetActive(true);
    }

    /// <summary>
    /// A titan marked as locked sends no request: the resource check is called with true and the
    /// method returns. Otherwise input is blocked until the server reply, and it is released on
    /// success or failure.
    /// </summary>
    public void UnlockTitan()
    {
        if (titanLocked)
        {
            BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, currentCost, true);
            return;
        }

        LoadingManager.Instance.EnableInputBlocker();
        GuildManager.Instance.UnlockTitan(titanId, resp =>
        {
            if (resp.success == true)
            {
                if (BlitzHelper.currentUser.guild.guildInfo.titanList != null)
                {
                    BlitzHelper.currentUser.guild.guildInfo.titanList.Add(titanId, new ServerObjects.TitanListData(BlitzHelper.currentUser.guild.guildInfo.guildID, 0, titanId, 0, 1, 0));
                }
                unlockButton.SetActive(false);
                lockImage.SetActive(false);
                switchButton.SetActive(true);
                unlockAnimation.enabled = true;
                unlockAnimation.Initialize(true);
                // Stops currency updates, which would otherwise show the unlock button again.
                CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
            }
            else
            {
                Debug.LogError("Error trying to purchase titan ID = " + titanId);
            }
            LoadingManager.Instance.DisableInputBlocker();

        });
    }
    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= CurrencyUpdated;
    }


    /// <summary>
    /// Recomputes the price and affordability; the change amounts and source passed in are not
    /// used.
    /// </summary>
    private void CurrencyUpdated(long crownChange, long coinChange, string source)
    {
        if(titanCost != null)
        {
            currentCost = (int)titanCost.unlock_cost_coins;
            costText.text = currentCost.ToString();
            titanLocked = !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, currentCost, false);
            UIDesaturater.SetDesaturated(unlockButton, titanLocked);
            unlockButton.SetActive(true);
        }
    }
}
