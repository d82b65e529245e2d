/*
 * Animates a hero's token bar from the count before a reward to the count after it. Initialize
 * stores the hero and tokens gained and starts DoFill. DoFill reads the owned tokens and the
 * rank-up cost, sets bar and text, and after half a second grows the bar with a looping sound and
 * a tick effect at the bar's edge. PlayAnim lets callers wait until the fill reaches its target.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class HeroTokenFillMenu : MonoBehaviour {

    public Text progressText;
    public Image progressBar;
    private float fillVal;
    private float targetFillVal;
    private GSCharacter character;
    private int tokens;
    public RectTransform m_FXAnchor;
    public GameObject fxTick;
    private PlaySoundResult tickSoundResult;

    public void Initialize(GSCharacter c, int tokensGained, bool enableAnimate = true) {
        character = c;
        tokens = tokensGained;
        StartCoroutine (DoFill (enableAnimate));
    }

    /// <summary>
    /// Waits for the fill that Initialize started.
    /// </summary>
    public IEnumerator PlayAnim() {
        while (fillVal < targetFillVal) {
            yield return null;
        }
    }

    /// <summary>
    /// An unowned hero counts as rank 1. Example: 30 tokens owned, 10 gained, cost 25: the start is
    /// 20/25 = 0.8 and the target 30/25 = 1.2. The text reads 25 / 25, because the shown count is
    /// clamped to 1..cost. If the cost or token entry is missing, both values keep their old
    /// values.
    /// </summary>
    public IEnumerator DoFill(bool enableAnimate = true) {
        
        Character unit = BlitzHelper.currentUser.GetUnitByClassID(character.classID);
        int rank = unit != null ? unit.rank : 1;
        GSCharacterRankUp rankUpCost = GSCharacterRankUp.GetRankUpCosts(character.id, character.rarity, rank);
        if (rankUpCost != null && BlitzHelper.currentUser.items.ContainsKey(character.tokenItemID)) {
            fillVal = Mathf.Clamp(BlitzHelper.currentUser.items[character.tokenItemID] - tokens, 0, rankUpCost.tokenQuantity) / (float)rankUpCost.tokenQuantity;
            targetFillVal = BlitzHelper.currentUser.items[character.tokenItemID] / (float)rankUpCost.tokenQuantity;
            this.progressText.text = Mathf.Clamp(BlitzHelper.currentUser.items[character.tokenItemID], 1, rankUpCost.tokenQuantity) + " / " + rankUpCost.tokenQuantity;
            if (enableAnimate) {
                this.progressBar.fillAmount = fillVal;
            }
            else {
                this.progressBar.fillAmount = targetFillVal;
            }
        }
        else {
            Debug.LogError("RankupCraftReq is null");
        }

        PositionTickFXAnchor();

        if (!enableAnimate) {
            yield break;
        }

        yield return new WaitForSeconds(0.5f);

        // fxTick is destroyed at the end, so a later DoFill on this object plays neither the sound
        // nor the effect.
        if (fillVal < 1 && fxTick != null) {
            tickSoundResult = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop", 0, false);
        } else {
            StopSound();
        }
        if(fxTick != null) {
            fxTick.SetActive(true);
        }

        while (fillVal < targetFillVal) {
            // Half a unit per second, so an empty-to-full fill takes two seconds. Past 1 the value
            // snaps to the target, while the bar stays clamped to 0..1.
            fillVal += Time.deltaTime * 0.5f;
            PositionTickFXAnchor();
            if (fillVal >= targetFillVal || fillVal > 1) {
                fillVal = targetFillVal;
            }
            this.progressBar.fillAmount = Mathf.Clamp(fillVal, 0f, 1f);
            yield return null;
        }

        if (fxTick != null) {
            Destroy(fxTick);
        }

        StopSound();
    }

    /// <summary>
    /// Example: fillAmount 0.4 puts both horizontal anchors at 40% of the width.
    /// </summary>
    private void PositionTickFXAnchor() {
        if (m_FXAnchor == null) {
            return;
        }

        m_FXAnchor.anchorMax = new Vector2(progressBar.fillAmount, m_FXAnchor.anchorMax.y);
        m_FXAnchor.anchorMin = new Vector2(progressBar.fillAmount, m_FXAnchor.anchorMin.y);
        m_FXAnchor.anchoredPosition = Vector2.zero;
    }

    public void StopSound() {
        if (tickSoundResult != null) {
            Singleton<AudioManager>.Instance.StopSound(tickSoundResult, 0.1f);
        }
    }
}
