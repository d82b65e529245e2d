/*
 * Overlay that greys out an unusable skill and shows one reason icon and the turns left. Icons
 * follow the priority silence, lock, cooldown, so a skill that is both silenced and locked shows
 * only the silence icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillUnuseablePanel : MonoBehaviour
{
    [SerializeField]
    private UIDesaturater                   m_Desaturater           = null;

    [SerializeField]
    private Text                            mTurnsUntilUseableText  = null;

    [SerializeField]
    private GameObject                      mSilencedIcon;
    [SerializeField]
    private GameObject                      mSkillLockedIcon;
    [SerializeField]
    private GameObject                      mCooldownIcon;

    public void Initialize(Skill skill)
    {
        // The whole panel is active only for an unusable skill, so the child settings below show
        // only then.
        gameObject.SetActive    (!skill.IsUseable());
        m_Desaturater.SetGreyscaled(!skill.IsUseable());

        mSilencedIcon.SetActive     (skill.IsSilenced());
        mSkillLockedIcon.SetActive  (!skill.IsSilenced() && skill.IsLocked());
        mCooldownIcon.SetActive     (!skill.IsSilenced() && !skill.IsLocked() && skill.IsOnCooldown());


        mTurnsUntilUseableText.gameObject.SetActive(!skill.IsUseable());
        // The count comes from the first positive duration in the same order. If none is positive,
        // the text keeps its previous value.
        if (skill.silenceDurationRemaining > 0)
        {
            mTurnsUntilUseableText.text = skill.silenceDurationRemaining.ToString();
        }
        else if (skill.lockDurationRemaining > 0)
        {
            mTurnsUntilUseableText.text = skill.lockDurationRemaining.ToString();
        }
        else if (skill.currentCooldown > 0)
        {
            mTurnsUntilUseableText.text = skill.currentCooldown.ToString();
        }
    }
}
