/*
 * Shows one hero skill as an icon button. Setup compares the character's awakened level with the
 * skill's level and, when the skill is still locked, greys the icon and shows a lock overlay. A
 * click builds a tooltip from the stored skill. Awake registers the click listener.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// A list item representing a skill in the Hero Info screen.
/// </summary>
[RequireComponent(typeof(Button))]
public class listItem_HeroInfoSkill : MonoBehaviour {

#pragma warning disable 649
    [SerializeField] private Material m_DesaturateMaterial;
    [SerializeField] private SpriteSwapper m_SkillImage;
    [SerializeField] private GameObject m_LockedContainer;
    #pragma warning restore 649

    [SerializeField] private Button m_Button;
    private Character m_Character;
    private Skill m_Skill;

    private bool m_SkillUnlocked;

    // =====================================
    // General
    // =====================================
    private void Awake() {
        // RequireComponent guarantees a Button exists, so this lookup replaces any serialized
        // reference with the one on this object.
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnButtonClicked);
    }

    public void Setup(Character character, Skill skill) {
        m_Character = character;
        m_Skill = skill;

        // If either is missing the item is hidden, and the fields are still overwritten with the
        // nulls.
        if (m_Character == null || m_Skill == null) {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);
        // The skill unlocks once the awakened level reaches the skill's level: awakenedLevel 2
        // against awakenLevel 3 is locked, and 3 against 3 is unlocked.
        m_SkillUnlocked = m_Character.awakenedLevel >= m_Skill.awakenLevel;

        m_SkillImage.SetSprite(m_Skill.img, false);
        if (!m_SkillUnlocked) {
            m_SkillImage.myImg.material = m_DesaturateMaterial;
        }

        if (m_LockedContainer != null) {
            m_LockedContainer.SetActive(!m_SkillUnlocked);
        }
    }

    // =====================================
    // General
    // =====================================
    private void OnButtonClicked() {
        GSTooltip tooltip = new GSTooltip();
        tooltip.localizedHeaderText = m_Skill.localizedDisplayName.ToUpper();
        tooltip.localizedInfoText = GetTooltipInfoText();
        tooltip.image = m_Skill.img;

        Tooltip.Get().OpenTooltip(tooltip);
    }

    private string GetTooltipInfoText() {
        string baseDescription = m_Skill.localizedDescription;
        string skillNameYellowHex = ColorUtility.ToHtmlStringRGBA(ColorConstants.skillNameYellow);

        string cooldownDescription = string.Empty;
        if (m_Skill.cooldown > 0) {
            // Only display cooldown info for active abilities
            cooldownDescription = "\n" + string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Skills_CooldownTurns, m_Skill.cooldown);
        }

        // The colour tag always wraps the cooldown part. With no cooldown it encloses an empty
        // string, so only the base description shows; with a cooldown of 2 the localized turns
        // line follows a line break in yellow.
        return string.Format("{0}<color=#{1}>{2}</color>", baseDescription, skillNameYellowHex, cooldownDescription);
    }
}
