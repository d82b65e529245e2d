/*
 * Animates a character's experience bar from an earlier total to its current total, stepping
 * through each level reached on the way. ShowExp computes the start and end totals, the level and
 * the base bar fill without animating. ShowExpGainAnimated then starts a timed fill whose length
 * grows with the levels involved, or extends a running fill for the same character. Update drives
 * the fill each frame, calls LevelUp when a threshold is crossed, and spawns tick effects. It
 * raises OnExpAnimationComplete at the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardXPBar : MonoBehaviour
{
    public delegate void expAnimationCompleteEvent(int startingTotalExp, int endingTotalExp);
    public event expAnimationCompleteEvent OnExpAnimationComplete;

    public delegate void levelUpEvent(int newLvl);
    public event levelUpEvent OnLevelUp;

    /// <summary>
    /// The duration is 1.3 s plus 0.5 s for each unit returned by CalculateLevelDifference, and
    /// ShowExpGainAnimated caps it at 5 s.
    /// </summary>
    public static readonly float BASE_ANIMATION_DURATION = 1.3f;
    public static readonly float MAX_ANIMATION_DURATION = 5f;
    private static readonly float ADDITIONAL_DURATION_PER_LEVEL = 0.5f;

    private static readonly float MIN_FILL_AMOUNT = 0.0f;
    private static readonly float MAX_FILL_AMOUNT = 0.98f;
    private static readonly float TICK_FX_INTERVAL = 0.05f;

    [Header("Internals")]
    public Image m_GainedXPBar;
    public Image m_XPBar;
    public Text m_XPText;
    public RectTransform m_FXAnchor;
    public GameObject m_TickFXPrefab;

    [Header("Config")]
    public AnimationCurve m_AnimationCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public int m_AnimationStartLevel = -1;

    private Character m_Character;

    private bool m_Animating = false;
    private float m_Timer = 0.0f;
    private float m_AnimationDuration = 0.0f;
    private float m_LastTickAtFillAmount = 0.0f;

    private int m_GainedXP = 0;
    private int m_LevelUpXP = 0;
    private int m_StartingTotalXP = 0;
    private int m_FinalTotalXP = 0;
    private int m_CurrentLevelTotalXP = 0;
    private int m_CurrentLevel = 0;

    public int GetCurrentLevel()
    {
        return m_CurrentLevel;
    }


    public bool IsAnimating()
    {
        return m_Animating;
    }

    public void ShowExpGainAnimated(Character character, int expGained)
    {
        // Gains for the character already animating extend the running animation instead of
        // restarting it. m_Character is only dereferenced once m_Animating is true, so it can
        // still be null on the first call.
        if(m_Animating && m_Character.id == character.id)
        {
            AddToAnimation(expGained);
            return;
        }

        ShowExp(character, expGained);
        // The gained overlay starts exactly where the base bar ends.
        m_GainedXPBar.fillAmount = m_XPBar.fillAmount;

        if(m_GainedXP > 0)
        {
            SpawnTickFX();

            m_Animating = true;
            m_Timer = 0;
            m_AnimationDuration = BASE_ANIMATION_DURATION + ADDITIONAL_DURATION_PER_LEVEL * CalculateLevelDifference(m_StartingTotalXP, m_FinalTotalXP, m_Character.rarity);
            m_AnimationDuration = Mathf.Min(m_AnimationDuration, MAX_ANIMATION_DURATION);
        }
    }

    /// <summary>
    /// The start total is displayExp minus the gain, and the end total is capped at the total for
    /// the character's max level. Example: displayExp 1200, gain 300, cap 1000 gives start 900, end
    /// 1000, and m_GainedXP 100.
    /// </summary>
    public void ShowExp(Character character, int expGained = 0)
    {
        m_Character = character;
        m_StartingTotalXP = m_Character.displayExp - expGained;
        m_FinalTotalXP = Mathf.Min(m_Character.displayExp, GSLevelExperience.total(m_Character.maxLevel, m_Character.rarity));
        m_GainedXP = m_FinalTotalXP - m_StartingTotalXP;

        m_CurrentLevel = GSLevelExperience.levelFromExperience(m_Character.rarity, m_StartingTotalXP);
        m_CurrentLevelTotalXP = GSLevelExperience.total(m_CurrentLevel, m_Character.rarity);
        m_LevelUpXP = GSLevelExperience.toNext(m_CurrentLevel, m_Character.rarity);

        float partialXP = m_StartingTotalXP - m_CurrentLevelTotalXP;
        var isMaxLevel = m_CurrentLevel >= character.maxLevel;

        if (isMaxLevel)
        {
            m_XPBar.color = ColorConstants.xpBarRewardFull;
            m_XPBar.fillAmount = 1.0f;
        }
        else
        {
            m_XPBar.color = ColorConstants.xpBarReward;
            m_XPBar.fillAmount = partialXP / m_LevelUpXP;
        }

        m_GainedXPBar.color = ColorConstants.xpBarRewardGain;
        m_GainedXPBar.fillAmount = 0;

        // Interrupting a running animation of the same character instance still raises
        // OnExpAnimationComplete, with the totals just computed.
        if (m_Animating && m_Character == character)
        {
            EndAnimation();
        }

        m_Animating = false;

        if(m_XPText != null)
        {
            m_XPText.text = "" + (m_StartingTotalXP - m_CurrentLevelTotalXP) + " / " + m_LevelUpXP;
        }

        Debug.Log("RewardXPBar.AddToAnimation: Starting xp: " + m_StartingTotalXP + " final xp: " + m_FinalTotalXP + " level total xp: " + m_CurrentLevelTotalXP);
    }

    private void AddToAnimation(int addAmount)
    {
        // Only experience below the max-level total is added; an amount of zero or less leaves the
        // animation unchanged.
        addAmount = Mathf.Min(addAmount, (GSLevelExperience.total(m_Character.maxLevel, m_Character.rarity) - m_FinalTotalXP));
        if(addAmount <= 0)
        {
            return;
        }

        // Finds the XP shown now, then rescales m_Timer so that, after the end total and duration
        // grow, the same linear fraction gives the same XP. Example: start 0, end 100, duration 2,
        // timer 1 gives 50. Adding 100 with 0.5 s extra makes end 200 and duration 2.5, and the
        // timer becomes 50 / 200 × 2.5 = 0.625.
        float currentXP = Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_Timer / m_AnimationDuration);

        float addedDuration = ADDITIONAL_DURATION_PER_LEVEL * CalculateLevelDifference(m_FinalTotalXP, m_FinalTotalXP + addAmount, m_Character.rarity);

        m_GainedXP += addAmount;
        m_FinalTotalXP += addAmount;

        m_AnimationDuration += addedDuration;
        m_Timer = (currentXP - m_StartingTotalXP) / (m_FinalTotalXP - m_StartingTotalXP) * m_AnimationDuration;

        Debug.Log("RewardXPBar.AddToAnimation: Added xp " + addAmount + " additional duration: " + addedDuration +
            " sanity check: " + currentXP + " == " + Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_Timer / m_AnimationDuration));
    }

    /// <summary>
    /// Sums the start total's fraction into its level, the end total's fraction into its level when
    /// that level is higher, and the whole levels strictly between the two. Example: 30% into level
    /// 2 and 50% into level 4 gives 0.3 + 0.5 + 1 = 1.8. Terms whose toNext is zero are skipped, so
    /// there is no division by zero.
    /// </summary>
    private float CalculateLevelDifference(float startingExp, float endingExp, int rarity)
    {
        float startLevel = GSLevelExperience.levelFromExperience(rarity, (int)startingExp);
        float endLevel = GSLevelExperience.levelFromExperience(rarity, (int)endingExp);

        float startLevelTotalXP = GSLevelExperience.total((int)startLevel, rarity);
        float endLevelTotalXP = GSLevelExperience.total((int)endLevel, rarity);

        float startToNextLevel = GSLevelExperience.toNext((int)startLevel, rarity);
        float endToNextLevel = GSLevelExperience.toNext((int)endLevel, rarity);

        float levelDifference = 0;
        if(startToNextLevel > 0)
        {
            levelDifference += (startingExp - startLevelTotalXP) / startToNextLevel;
        }

        if(endLevel - startLevel > 0 && endToNextLevel > 0)
        {
            levelDifference += (endingExp - endLevelTotalXP) / endToNextLevel;
        }

        if(endLevel - startLevel > 1)
        {
            levelDifference += endLevel - 1 - startLevel;
        }

        return levelDifference;
    }

    /// <summary>
    /// Puts both x anchors at the gained bar's fill fraction, so the effect anchor follows the
    /// leading edge of the fill.
    /// </summary>
    private void PositionTickFXAnchor()
    {
        if (m_FXAnchor == null)
        {
            return;
        }

        m_FXAnchor.anchorMax = new Vector2(m_GainedXPBar.fillAmount, m_FXAnchor.anchorMax.y);
        m_FXAnchor.anchorMin = new Vector2(m_GainedXPBar.fillAmount, m_FXAnchor.anchorMin.y);
        m_FXAnchor.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Records the fill at which this effect spawned, which Update compares against. Each effect is
    /// destroyed after 3 s.
    /// </summary>
    private void SpawnTickFX()
    {
        if (m_TickFXPrefab == null)
        {
            return;
        }

        PositionTickFXAnchor();
        m_LastTickAtFillAmount = m_GainedXPBar.fillAmount;

        GameObject spawned = (GameObject)Instantiate(m_TickFXPrefab);

        spawned.transform.localScale = new Vector3(0.07f, 0.08f, 1f);
        spawned.transform.SetParent(m_FXAnchor, false);
        spawned.transform.localPosition = Vector3.zero;
        Destroy(spawned, 3f);
    }

    /// <summary>
    /// Resets the base bar to empty because the gained overlay now measures progress within the new
    /// level.
    /// </summary>
    private void LevelUp()
    {
        m_CurrentLevel += 1;
        m_CurrentLevelTotalXP = GSLevelExperience.total(m_CurrentLevel, m_Character.rarity);
        m_LevelUpXP = GSLevelExperience.toNext(m_CurrentLevel, m_Character.rarity);
        m_XPBar.fillAmount = MIN_FILL_AMOUNT;

        if (OnLevelUp != null)
        {
            OnLevelUp(m_CurrentLevel);
        }
    }

    private void EndAnimation()
    {
        m_Animating = false;

        if (OnExpAnimationComplete != null)
        {
            OnExpAnimationComplete(m_StartingTotalXP, m_FinalTotalXP);
        }
    }

    void Update()
    {
        if (!m_Animating)
        {
            return;
        }

        m_Timer += Time.deltaTime;
        // The curve reshapes the timer fraction before the lerp. At most one LevelUp happens per
        // frame, so a gain that spans several levels catches up over the following frames.
        float currentTotalXP = Mathf.Lerp(m_StartingTotalXP, m_FinalTotalXP, m_AnimationCurve.Evaluate(m_Timer / m_AnimationDuration));

        if((currentTotalXP - m_CurrentLevelTotalXP + Core.Util.EPSILON) >= m_LevelUpXP)
        {
            LevelUp();
        }

        currentTotalXP -= m_CurrentLevelTotalXP;
        float fillAmount = currentTotalXP / m_LevelUpXP;
        m_GainedXPBar.fillAmount = fillAmount;
        PositionTickFXAnchor();

        // A new tick effect appears each time the fill moves more than 0.05 from the last one,
        // including the drop back near zero after a level up.
        if(Mathf.Abs(fillAmount - m_LastTickAtFillAmount) > TICK_FX_INTERVAL)
        {
            SpawnTickFX();
        }

        if(m_XPText != null)
        {
            m_XPText.text = "" + Mathf.FloorToInt(currentTotalXP + Core.Util.EPSILON) + " / " + m_LevelUpXP;
        }

        if (m_Timer > m_AnimationDuration)
        {
            EndAnimation();
        }
    }
}
