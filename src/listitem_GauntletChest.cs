/*
 * Shows one gauntlet chest as collected or not collected, with a tooltip to match. A collected
 * chest shows a collected header and note. An uncollected one shows a header and requirement text
 * that put the chest number and the required kill count into the localized format strings. The two
 * panels are always set to opposite states.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listitem_GauntletChest : MonoBehaviour
{
    [SerializeField]
    private GameObject m_NotCollectedPanel;
    [SerializeField]
    private GameObject m_CollectedPanel;
    [SerializeField]
    private TooltipButton m_TooltipButton;

    public void Initialize(int chestNumber, int killsRequired, bool collected)
    {
        if (collected)
        {
            this.m_TooltipButton.SetCustomTooltip(string.Format(ScriptLocalization.Data_GSTooltip_headerText_GauntletChestCollected, chestNumber), ScriptLocalization.Data_GSTooltip_infoText_GauntletChestCollected);
        }
        else
        {
            this.m_TooltipButton.SetCustomTooltip(string.Format(ScriptLocalization.Data_GSTooltip_headerText_GauntletChestRequirements, chestNumber), string.Format(ScriptLocalization.Data_GSTooltip_infoText_GauntletChestRequirements, killsRequired));
        }
        this.m_NotCollectedPanel.SetActive(!collected);
        this.m_CollectedPanel.SetActive(collected);
    }
}
