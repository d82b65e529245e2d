/*
 * Displays one hero stat as text, showing separately the share an equipped pet contributes, and
 * opens a tooltip on click. Setup stores the character, the pet and a base value that already
 * includes any pet bonus. The text layout then depends on whether a pet is present and has a stat
 * of the configured type. Health gets its own plain integer layout, while other stats apply the
 * display multiplier and suffix. Clicking looks up a static tooltip by ID and adds a pet footer
 * when one applies.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// A list item representing a stat in the Hero Info screen.
/// </summary>
[RequireComponent(typeof(Button))]
public class listItem_HeroInfoStat : MonoBehaviour {

    #pragma warning disable 649
    [SerializeField] private PetStatType m_PetStatType;
    [SerializeField] private Text m_StatText;
    #pragma warning restore 649

    private Button m_Button;
    private Character m_Character;
    private Pet m_Pet;

    private float m_BaseValue;
    /// <summary>
    /// Scale and suffix are applied before display: multiplier 100 with suffix "%" turns 0.25 into
    /// "25%".
    /// </summary>
    [SerializeField] private float m_DisplayMultiplier = 1.0f;
    [SerializeField] private string m_DisplaySuffix = string.Empty;

    [SerializeField] private string m_TooltipID = string.Empty;
    
    // =====================================
    // General
    // =====================================
    private void Awake() {
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Character character, Pet pet, float baseValue) {
        m_Character = character;
        m_Pet = pet;
        m_BaseValue = baseValue;
        SetStatText();
    }

    private void SetStatText() {
        if (m_Pet != null) {
            SetStatValueWithPet();
        } else {
            SetStatValueWithoutPet();
        }
    }

    private void SetStatValueWithPet() {
        if (m_PetStatType == PetStatType.Health) {
            SetHpValueWithPet();
            return;
        }

        Pet.Stat matchingStat = m_Pet.stats.Find(match => match.type == m_PetStatType);
        if (matchingStat != null) {
            string textFormat = "{0}{1} <color=#{2}> +{3}{4}</color>";
            // The pet amount is subtracted because the base value already contains it: base 120,
            // pet amount 20, multiplier 1 and suffix "%" give "100% <color=#..> +20%</color>".
            string baseValue = GameUtil.FormatNumber(Mathf.RoundToInt((m_BaseValue - matchingStat.amount) * m_DisplayMultiplier));
            string bonusValue = GameUtil.FormatNumber(Mathf.RoundToInt(matchingStat.amount * m_DisplayMultiplier));
            string bonusColor = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);

            // NOTE: This one is the only stat value display which contains the display suffix twice.
            m_StatText.text = string.Format(
               textFormat,
               baseValue,
               m_DisplaySuffix,
               bonusColor,
               bonusValue,
               m_DisplaySuffix);
        } else {
            // A pet without this stat type shows the plain value.
            SetStatValueWithoutPet();
        }
    }

    private void SetStatValueWithoutPet() {
        string value = GameUtil.FormatNumber(Mathf.RoundToInt(m_BaseValue * m_DisplayMultiplier));
        m_StatText.text = value + m_DisplaySuffix;
    }

    private void SetHpValueWithPet() {
        Pet.Stat matchingHPStat = m_Pet.stats.Find(match => match.type == PetStatType.Health);
        if (matchingHPStat != null) {
            string textFormat = "{0} <color=#{1}> +{2}</color>";
            string bonusColor = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);
            // This is the same subtraction as for other stats, but without the multiplier, suffix
            // or number formatting: 1500 with a pet giving 300 shows "1200" and "+300".
            int baseValue = Mathf.RoundToInt(m_BaseValue - matchingHPStat.amount);
            int bonusValue = Mathf.RoundToInt(matchingHPStat.amount);

            m_StatText.text = string.Format(
                textFormat,
                baseValue,
                bonusColor,
                bonusValue);
        } else {
            SetStatValueWithoutPet();
        }
    }

    // =====================================
    // General
    // =====================================
    private void OnButtonClicked() {
        GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(m_TooltipID);
        // The header is upper-cased on the object returned by the lookup itself.
        tooltip.localizedHeaderText = tooltip.localizedHeaderText.ToUpper();

        string footer = GetTooltipFooterText();
        // Without a pet contribution the plain tooltip is used; otherwise the stat tooltip carries
        // the footer.
        if (string.IsNullOrEmpty(footer)) {
            Tooltip.Get().OpenTooltip(tooltip);
        } else {
            StatTooltip.Get().OpenTooltip(tooltip, footer);
        }
    }

    private string GetTooltipFooterText() {
        string footer = string.Empty;
        if (m_Pet != null) {
            Pet.Stat matchingStat = m_Pet.stats.Find(match => match.type == m_PetStatType);
            if (matchingStat != null) {
                // This uses the configured stat type even for Health, so the footer applies the
                // multiplier and suffix there too, followed by the pet's name and the localized
                // pet label.
                string textFormat = "+{0}{1} {2} {3}";
                string bonusValue = GameUtil.FormatNumber(Mathf.RoundToInt(matchingStat.amount * m_DisplayMultiplier));
                string petName = m_Pet.localizedName;
                string source = ScriptLocalization.TXT_SCRIPTS_HeroCollection_Pet;

                footer = string.Format(textFormat, bonusValue, m_DisplaySuffix, petName, source);
            }
        }
        return footer;
    }
}
