/*
 * Skill bar that fills its buttons from a skill list and tracks which skill is selected. init sets
 * up the buttons and auto-selects the first skill that is not null and not on cooldown. That
 * auto-select, button clicks and buttonPressed all raise onSkillSelected, to which Awake
 * subscribes selectSkill, so outside listeners hear the same selections. selectSkill moves a
 * freshly created indicator onto the chosen button and may open the skill tooltips; a long press
 * opens them too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillSelectionPanelBehaviour : MonoBehaviour
{
    /// <summary>
    /// userInitiated is false only for the automatic selection made in init.
    /// </summary>
    public delegate void skillSelected(int skillId, bool userInitiated);
    public event skillSelected onSkillSelected;

    public string                           mSilenceTooltipID                       = null;
    public string                           mSkillLockTooltipID                     = null;
    public string                           mCooldownTooltipID                      = null;
    public Tooltip                          mUnuseableSkillTooltip                  = null;
    public Tooltip                          mSkillInfoTooltip                       = null;
    
    public GameObject                       mSelectionIndicatorPrefab               = null;

    public float                            mTooltipDisplayDuration                 = 5.0f;

    private List<Skill>                     mSkillData                              = null;
    /// <summary>
    /// -1 after init means no selection. selectSkill acts only on an index that differs from this.
    /// </summary>
    private int                             mSeletedIndex                           = 0;

    public SelectedSkillBehaviour           mSelectionIndicator                     = null;

    public SkillButtonBehaviour[]           mSkillButtons                           = new SkillButtonBehaviour[4];
    public bool                             tutorialSkillSelected                   = false;

    public float                            mPressDuration                          = 0.2f;
    public Vector3                          mPressedScale                           = Vector3.one;

    public void buttonPressed(int buttonID)
    {
        Debug.Log("button pressed");
        if (onSkillSelected != null)
        {
            onSkillSelected(buttonID, true);
        }
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void SetAlpha(float alpha)
    {
        GetComponent<CanvasGroup>().alpha = alpha;
        // The tooltip fades follow the panel's alpha, so dimming the panel dims them as well.
        mUnuseableSkillTooltip.m_MainPanel.m_Fade.SetAlpha(alpha);
        mSkillInfoTooltip.m_MainPanel.m_Fade.SetAlpha(alpha);
    }

    public void init(List<Skill> data)
    {
        gameObject.SetActive(true);
        // Reset to -1 so the auto-select below counts as a change and places the indicator, even
        // when it picks the same index as before.
        mSeletedIndex = -1;
        mSkillData = data;

        for (int i = 0; i < mSkillButtons.Length; ++i)
        {
            // With 3 skills and 4 buttons, the fourth button is hidden. Skills past the last
            // button get no button.
            if (i >= mSkillData.Count)
            {
                mSkillButtons[i].gameObject.SetActive(false);
            }
            else
            {
                mSkillButtons[i].mSprite.SetSprite(mSkillData[i].img);
                mSkillButtons[i].gameObject.SetActive(true);
                // An unusable skill is shown but not interactable, which blocks presses in
                // OnPointerDown; its unusable panel shows the reason.
                mSkillButtons[i].interactable = mSkillData[i].IsUseable();
                mSkillButtons[i].m_SkillUnuseablePanel.Initialize(mSkillData[i]);
            }
        }

        // Skip hero skills on cooldown.
        if (onSkillSelected != null)
        {
            // The chosen index may be past the last button; setSkillSelected then places no
            // indicator.
            for (int i = 0; i < mSkillData.Count; ++i)
            {
                if (mSkillData[i] == null || mSkillData[i].currentCooldown > 0)
                {
                    continue;
                }

                // false marks the choice as automatic, so tutorialSkillSelected is not set by it.
                onSkillSelected(i, false);
                break;
            }
        }
    }

    void Awake()
    {
        // Subscribes before the buttons are wired, so every selection raised by a click reaches
        // selectSkill.
        onSkillSelected += selectSkill;

        for (int i = 0; i < mSkillButtons.Length; ++i)
        {
            // Copies the loop index so each lambda keeps its own button's id.
            int             id          = i;
            SkillButtonBehaviour button = mSkillButtons[i];

            button.SetPressDuration(mPressDuration);
            button.SetPressedScale(mPressedScale);

            // Raises the event instead of calling selectSkill, so outside listeners also see user
            // selections.
            button.AddListener_onClick      (
                                            () =>
                                            {
                                                (onSkillSelected as skillSelected)(id, true);
                                            });

            // A long press only opens the tooltips and leaves the selection unchanged.
            button.AddListener_onLongPress
            (
                () =>
                {
                    showTooltip(id);
                }
            );
        }
    }

    private void selectSkill(int skillID, bool userInitiated)
    {
        // Selecting the same skill again does not rebuild the indicator or reopen the tooltips,
        // but a repeat by the user still sets tutorialSkillSelected.
        if (mSeletedIndex != skillID)
        {
            mSeletedIndex = skillID;
            setSkillSelected(userInitiated);
        }

        if (userInitiated)
        {
            tutorialSkillSelected = true;
        }
    }

    private void setSkillSelected(bool userInitiated)
    {
        if (mSelectionIndicator != null)
        {
            // Every change destroys the previous indicator and creates a new one.
            Destroy(mSelectionIndicator.gameObject);
        }

        if (mSelectionIndicatorPrefab != null && mSeletedIndex < mSkillButtons.Length)
        {
            mSelectionIndicator = Instantiate(mSelectionIndicatorPrefab).GetComponent<SelectedSkillBehaviour>();
            // false keeps the indicator's local layout under the new parent. Sibling index 0 draws
            // it behind the button's other children.
            mSelectionIndicator.mRectTransform.SetParent(mSkillButtons[mSeletedIndex].mRectTransform, false);
            mSelectionIndicator.mRectTransform.SetSiblingIndex(0);

            // Automatic selections open the tooltips too, unless the tutorial flag suppresses
            // them.
            if (!IntroTutorialManager.hideAutoSkillDescription)
            {
                showTooltip(mSeletedIndex);
            }
        }
    }

    private void showTooltip(int skillID)
    {
        // Reasons are checked in the order silence, lock, cooldown, and only the first match is
        // shown. A usable skill closes the unusable tooltip. The info tooltip opens in every case.
        if (mSkillData[skillID].silenceDurationRemaining > 0)
        {
            mUnuseableSkillTooltip.OpenTooltip(mSilenceTooltipID, mTooltipDisplayDuration);
        }
        else if (mSkillData[skillID].lockDurationRemaining > 0)
        {
            mUnuseableSkillTooltip.OpenTooltip(mSkillLockTooltipID, mTooltipDisplayDuration);
        }
        else if (mSkillData[skillID].currentCooldown > 0)
        {
            mUnuseableSkillTooltip.OpenTooltip(mCooldownTooltipID, mTooltipDisplayDuration);
        }
        else
        {
            mUnuseableSkillTooltip.CloseTooltip();
        }

        mSkillInfoTooltip.OpenTooltip(mSkillData[skillID].GenerateTooltip(), mTooltipDisplayDuration);
    }

    public void dismissTooltip()
    {
        mUnuseableSkillTooltip.CloseTooltip();
        mSkillInfoTooltip.CloseTooltip();
    }
}
