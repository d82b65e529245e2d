/*
 * Draws one hero row in the guild donation screen. It shows the hero portrait, a token progress
 * bar and count, an optional power readout, and a bonus frame and gradient. Setup or Init fills it
 * from a DonationItemData, then ReInit sets the hero and resets the bar through ChangeFill(0). The
 * popup can call ChangeFill again as donations are staged. A click either hands the hero's class
 * to the popup for donating or closes the donate view, depending on whether the user still holds
 * that hero's tokens.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * description: this class serves as the base for all of the items in the guild donation screen
 */
public class DonationListItem : MonoBehaviour, ScrollBox2ListItem<DonationItemData>
{
  // -- vars --
  [SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
  [SerializeField] private Image m_TokenProgress;
  [SerializeField] private Text m_TokenCount;
  [SerializeField] private Button m_Button;
  [SerializeField] private Text m_PowerReadout;
  [SerializeField] private SpriteSwapper m_Frame;
  [SerializeField] private SpriteSwapper m_Gradiant;
  [SerializeField] private TooltipButton m_TT;

  // -- cached fields --
  private GSCharacter m_Character;
  private DonationsPopup m_Controller;
  private Character m_CharacterInstance;

  //-- Setup for the min box system
  public void Setup(DonationItemData data)
  {
    Init(data.StaticCharacter, data.Controller, data.CharacterInstance, data.Bonus);
  }

  public GSCharacter Character { get { return m_Character; } }
  public RectTransform ImageTrans() { return m_CharacterPortrait.m_CharacterImage.myImg.rectTransform; }
  /// <summary>
  /// Rank 1 is assumed when no character instance exists. ChangeFill uses this rank to pick costs
  /// and layout.
  /// </summary>
  public int Rank { get { return (m_CharacterInstance == null ? 1 : m_CharacterInstance.rank); } }
  public float Fill { get { return m_TokenProgress.fillAmount; } }
  public string Readout { get { return m_TokenCount.text; } }
  // accessors ---

  // -- functions --

  // setup
  public void Init(GSCharacter chara, DonationsPopup controller, Character charaInstance, bool bonus)
  {
    // With no character instance the power readout is hidden.
    m_CharacterInstance =charaInstance;
    if(charaInstance != null)
    {
      float power = charaInstance.displayPower;
      m_PowerReadout.transform.parent.gameObject.SetActive(true);
      // The power is rounded to a whole number before formatting.
      m_PowerReadout.text = GameUtil.FormatNumber(Mathf.RoundToInt(power));
    }
    else
    {
      m_PowerReadout.transform.parent.gameObject.SetActive(false);
    }
    m_Controller = controller;
    ReInit(chara, bonus);
  }
  // re-setup; kept in case I have to use this item somewhere else and it needs to change form
  public void ReInit(GSCharacter chara, bool bonus)
  {
    // m_Character is set before ChangeFill runs, since ChangeFill reads its id, rarity and token
    // item.
    m_Character = chara;
    m_CharacterPortrait.InitializeStaticCharacter(chara);
    ChangeFill(0);
    // The frame and gradient only show for bonus heroes. Rarity above 4 picks the legendary
    // sprites, so rarity 5 gets "legendary_frame" and rarity 4 gets "regular_frame".
    m_Frame.gameObject.SetActive(bonus);
    m_Gradiant.gameObject.SetActive(bonus);
    m_Frame.SetSprite(chara.rarity > 4 ? "legendary_frame" : "regular_frame");
    m_Gradiant.SetSprite(chara.rarity > 4 ? "legendary_gradient" : "regular_gradient");
    gameObject.SetActive(true);
  }

  public void ChangeFill(int currentDonations)
  {
    // Cost lookup rank is capped at 5, so a rank 7 hero looks up rank 5 costs.
    GSCharacterRankUp rankUp = GSCharacterRankUp.GetRankUpCosts(m_Character.id, m_Character.rarity, Mathf.Min(Rank, 5));
    float fillAmnt = 0f;
    float newCount = 0f;
    if (rankUp == null)
    {
      newCount = 1f;
      return;
    }
    else
    {
      if (BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID))
      {
        // The count subtracts donations already staged. For example, 30 tokens owned minus 10
        // staged gives 20. With a cost of 40, the fill is 20/40 = 0.5, clamped to the range 0 to
        // 1.
        newCount = BlitzHelper.currentUser.items[m_Character.tokenItemID] - currentDonations;
        fillAmnt = Mathf.Clamp(((float)newCount) / ((float)rankUp.tokenQuantity), 0f, 1f);
      }
    }
    
    // A hero with no tokens left is greyed out and its tooltip is turned on.
    m_CharacterPortrait.Desaturate(newCount <= 0f);
    m_TT.enabled = newCount <= 0f;
    // Below rank 6 the row shows "count / cost". At rank 6 or more it shows only the count, and
    // the bar is full whenever any tokens remain.
    if (Rank < 6)
    {
      m_TokenProgress.fillAmount = fillAmnt;
      m_TokenCount.text = "<color=#fff985>" + newCount + " </color><size=20>/ " + rankUp.tokenQuantity + " </size>";
    }
    else
    {
      m_TokenProgress.fillAmount = (newCount > 0f) ? 1f : 0f;
      m_TokenCount.text = "<color=#fff985>" + newCount + " </color>";
    }
  }

  // hide the item
  public void Hide() { gameObject.SetActive(false); }

  // on the minbox script
  public void OnClicked()
  {
    
    // The donate path needs at least one token of this hero in the user's items; otherwise the
    // donate view is closed.
    if(m_Character != null && BlitzHelper.currentUser.items.ContainsKey(m_Character.tokenItemID) && BlitzHelper.currentUser.items[m_Character.tokenItemID] > 0)
    {
      m_Controller.MoveDonator(m_Character.classID);
    }
    else
    {
      m_Controller.CloseDonate();
    }
    
  }
}
