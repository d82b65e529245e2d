/*
 * Displays one dice-event item. Setup looks the item up by its ID and shows its sprite and a
 * multiplier line, such as "3x" followed by the resource name. Clicking the child button opens a
 * tooltip built from the stored item's name, description and image.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventProgressionDiceEventItem : MonoBehaviour
{
    [SerializeField] private SpriteSwapper m_ItemImage = null;
    [SerializeField] private Text m_DescriptionText = null;

    private Button m_Button;
    private GSDiceEventItem m_DiceEventItem;
    private string m_LocalizedResourceName;
    private GSItem m_Item;


    private void Awake()
    {
        m_Button = GetComponentInChildren<Button>();
        if (m_Button != null)
        {
            m_Button.onClick.AddListener(OnButtonClicked);
        }
    }


    public void Setup(GSDiceEventItem diceEventItem, string localizedResourceName)
    {
        m_DiceEventItem = diceEventItem;
        m_LocalizedResourceName = localizedResourceName;

        m_Item = DB.ItemDB.GetItem(diceEventItem.itemID);
        m_ItemImage.SetSprite(m_Item.img, false);

        // The float multiplier is rounded for display, so 2.4 shows as "2x".
        int xpMultiplier = Mathf.RoundToInt(diceEventItem.xpMultiplier);
        m_DescriptionText.text = string.Format("{0}x {1}", xpMultiplier, m_LocalizedResourceName);
    }


    private void OnButtonClicked()
    {
        GSTooltip tooltipInputs = new GSTooltip
        {
            localizedHeaderText = m_Item.localizedDisplayName,
            localizedInfoText = m_Item.localizedDisplayDescription,
            image = m_Item.img
        };

        Tooltip.Get().OpenTooltip(tooltipInputs);
    }
}
