/*
 * Plays the PvP win-progress bar after a battle. DoFill looks up the current and needed win counts
 * for the tier and shows the bar one win short. Within a 2.3-second window it waits 0.78 seconds,
 * flies a coin in once, and fills with a looping sound. Both timers are reset on each call.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PvpTokenFillMenu : MonoBehaviour {

    [SerializeField]
    private Text txtProgress;
    [SerializeField]
    private Image progressBar;
    [SerializeField]
    private Image flyingCoin;

    private Vector2 flyingCoinEndPos;
    private Vector2 flyingCoinStartPos;
    private float fillVal;
    private float targetFillVal;
    private KeyValuePair<int, int> winTierValues;

    private float timeTillClose = 2.3f;
    private float timeWaitToFill = 0.78f;

    public IEnumerator DoFill(bool isRewardWin, int tier) {
        this.gameObject.SetActive(true);
        timeTillClose = 2.3f;
        timeWaitToFill = 0.78f;

        // After a reward win the kill count is read one lower. Example, Key 2 and Value 5: a
        // normal win starts at 1/5 and fills to 0.4, ending on 2/5. A reward win bumps Key to 3,
        // starts at 2/5 and fills to 1, ending on 3/5.
        winTierValues = DB.PvpDB.GetNextWinsRewardsValues(isRewardWin ? BlitzHelper.currentUser.pvpDailyKills - 1 : BlitzHelper.currentUser.pvpDailyKills, tier);
        int diff = winTierValues.Value - winTierValues.Key;

        targetFillVal = (float)winTierValues.Key / (float)winTierValues.Value;

        if (isRewardWin) {
            // We need to tie off the bar at 100% because of the weirdness of treating this like a token item
            targetFillVal = 1;
            winTierValues = new KeyValuePair<int, int>(winTierValues.Key + 1, winTierValues.Value);
        }

        this.txtProgress.text = string.Format("{0}/{1}", winTierValues.Key - 1, winTierValues.Value);
        fillVal = ((winTierValues.Key - 1) / (float)winTierValues.Value);
        this.progressBar.fillAmount = fillVal;
        // With both values 0 the target is NaN. fillVal < targetFillVal is then never true, so the
        // bar stays forced full beside the all-claimed text.
        if (winTierValues.Value == 0 && winTierValues.Key == 0) {
            LocUtil.AssignText(txtProgress, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Pvp_AllChestsClaimed);
            progressBar.fillAmount = 1f;
        }

        flyingCoin.gameObject.SetActive(false);
        bool didSound = false;
        PlaySoundResult sound = null;

        // timeTillClose and timeWaitToFill are fields and are reset at the start of each DoFill.
        while (timeTillClose > 0) {
            timeTillClose -= Time.deltaTime;
            if (timeTillClose < 0) {
                yield break;
            }

            if (fillVal < targetFillVal) {
                timeWaitToFill -= Time.deltaTime;
                if (timeWaitToFill < 0) {
                    // Runs once: it hides the token mesh found by name and tweens the coin from a
                    // fixed start to its layout position. That 0.6-second wait is not taken off
                    // timeTillClose, since each pass subtracts only one frame's delta.
                    if (!didSound) {
                        if (GameObject.Find("token_pvp_mainmesh") != null) {
                            GameObject.Find("token_pvp_mainmesh").SetActive(false);
                        } else {
                            Debug.LogError("token_pvp_mainmesh not found to hide! has the pvp token object been renamed?");
                        }

                        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_shop_newitems_crowns");
                        flyingCoinEndPos = flyingCoin.rectTransform.anchoredPosition;
                        flyingCoin.gameObject.SetActive(true);
                        flyingCoin.rectTransform.anchoredPosition = new Vector2(548.5f, -62f);
                        flyingCoin.rectTransform.DOAnchorPos(flyingCoinEndPos, 0.6f);
                        yield return new WaitForSeconds(0.6f);
                        flyingCoin.gameObject.SetActive(false);
                        didSound = true;
                        sound = Singleton<AudioManager>.Instance.PlaySound("ui_victorypanel_playerxp_count_loop", 0, false);
                    }
                    // One unit per second. The text shows the final count only when the target is
                    // reached.
                    fillVal += Time.deltaTime;
                    if (fillVal >= targetFillVal) {
                        fillVal = targetFillVal;
                        this.txtProgress.text = string.Format("{0}/{1}", winTierValues.Key, winTierValues.Value);
                    }
                    progressBar.fillAmount = Mathf.Clamp(fillVal, 0f, 1f);
                }
            } else {
                if (sound != null) {
                    Singleton<AudioManager>.Instance.StopSound(sound, 0.1f);
                }
            }

            yield return null;
        }
    }
}
