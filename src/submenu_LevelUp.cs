/*
 * Plays the level-up screen for a character. ShowLevelUp activates the menu, stores the start and
 * end total experience and runs LevelUpAnimation. That coroutine fills one randomly picked stat
 * row per level gained, enlarges the model, fades the images out, slides the panels off screen and
 * fades in the stat rows. It then waits for ButtonOkay and plays the same steps in reverse.
 * OnEnable records where each sliding panel rests, and OnDisable puts the panels back there and
 * stops the tick sound, so an animation that is cut short does not leave the layout out of place.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class submenu_LevelUp : GameMenu, IGameMenu
{
    [SerializeField] List<RectTransform> toSlideLeft;
    [SerializeField] List<RectTransform> toSlideRight;
    [SerializeField] List<RectTransform> toSlideDown;
    [SerializeField] List<Image> toFadeOut;

    [SerializeField] Text title;
    [SerializeField] Text heroNameText;
    [SerializeField] Text heroClassText;

    [SerializeField] listItem_LevelUpStat hp;
    [SerializeField] listItem_LevelUpStat attack;
    [SerializeField] listItem_LevelUpStat defense;
    [SerializeField] listItem_LevelUpStat skill;
    [SerializeField] listItem_LevelUpStat speed;
    [SerializeField] listItem_LevelUpStat power;

    private Dictionary<RectTransform, Vector2> originalPositions;
    private bool okayClicked;
    private int startingTotalExp;
    private int endingTotalExp;

    //Sounds
    PlaySoundResult m_levelUpTickSound;

    /// <summary>
    /// Activating first also triggers OnEnable, which records the resting panel positions before
    /// any slide.
    /// </summary>
    public void ShowLevelUp(Character character, GameObject model, int startingTotalExp, int endingTotalExp)
    {
        gameObject.SetActive(true);
        this.startingTotalExp = startingTotalExp;
        this.endingTotalExp = endingTotalExp;
        StartCoroutine(LevelUpAnimation(character, model));
        // Resetting after StartCoroutine is still in time, because the coroutine yields at its
        // first timed step and only reads this flag much later.
        okayClicked = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Rebuilt on each enable, so positions are taken from the layout as it is at that moment.
        originalPositions = new Dictionary<RectTransform, Vector2>();
        foreach (var rectTList in new List<List<RectTransform>> { toSlideLeft, toSlideRight, toSlideDown } )
        {
            foreach (var rt in rectTList)
            {
                originalPositions[rt] = rt.anchoredPosition;
            }
        }
    }

    protected override void OnDisable()
    {
        if (m_levelUpTickSound != null)
        {
            // Fades the sound out over 0.1 seconds and drops the handle, so it is not stopped
            // twice.
            Singleton<AudioManager>.Instance.StopSound(m_levelUpTickSound, 0.1f);
            m_levelUpTickSound = null;
        }
        if (originalPositions != null)
        {
            foreach (var rectTList in new List<List<RectTransform>> { toSlideLeft, toSlideRight, toSlideDown })
            {
                foreach (var rt in rectTList)
                {
                    // Slide coroutines stop when the object is disabled, so this is what brings
                    // panels back after an interrupted animation.
                    rt.anchoredPosition = originalPositions[rt];
                }
            }
        }
        base.OnDisable();
    }

    private IEnumerator LevelUpAnimation(Character character, GameObject model)
    {
        // The six stat rows that levels are handed out to.
        Randomizer<listItem_LevelUpStat> showRest = new Randomizer<listItem_LevelUpStat> { hp, attack, defense, skill, speed, power };
        int levelCaps = (int)BlitzConst.Instance.GetFloat("level_caps");
        int level = 0;
        int n = 0;
        // n adds up each level's cost counted from startingTotalExp. Example: start 100, end 350,
        // each level costing 100: n=0 and n=100 give full levels (level becomes 2). At n=200,
        // 200+100 exceeds 250, so a partial row is set for level 3. n then becomes 300, and 400 is
        // not below 350, so the loop stops.
        while (startingTotalExp + n < endingTotalExp)
        {
            // level starts at 0 here, not at the character's current level.
            int expForThisLevel = character.ExpRequiredForLevel(level + 1);
            // A level that cannot be completed inside the gained range gets a partial row. level
            // is not raised, but n still grows, which ends the loop.
            if (n + expForThisLevel > endingTotalExp - startingTotalExp)
            {
                listItem_LevelUpStat etf;
                // Past the level_caps constant no row is filled.
                if (level < levelCaps)
                    etf = showRest.GetOne();
                else
                    etf = null;
                if (etf != null)
                    etf.SetStats(level + 1, character.ExpTowardsNextLevel(endingTotalExp + 1));
            }
            else
            {
                listItem_LevelUpStat etf;
                if (level < levelCaps)
                    etf = showRest.GetOne();
                else
                    etf = null;
                if (etf != null)
                    etf.SetStats(level + 1, 0);
                level++;
            }
            n += expForThisLevel;
        }
        this.SetTextValues(character);
        //-------------------- MODEL SCALE ------------------------

        var modelStartScale = model.transform.localScale;
        // The target scale is a fixed 1.6 and does not depend on the model's starting scale.
        var modelHighScale = Vector3.one * 1.6f;

        // With LerpUnclamped this curve can push the scale past 1.6 before it settles.
        Func<float, float> easeOutBack = (t) => GameUtil.CubicBezier(t, 0.19f, 1.43f, 0.63f, 0.95f);
        Func<float, float> easeOut = (t) => Mathf.Pow(t, 0.5f);
        yield return Core.Util.DoForDuration(1.2f, t => model.transform.localScale = Vector3.LerpUnclamped(modelStartScale, modelHighScale, easeOutBack(t)), null);

        // Keyed by image, so the fade back restores each image's own colour and alpha.
        var originalColors = this.toFadeOut.ToDictionary(x => x, x => x.color);
        var fadedColors = this.toFadeOut.ToDictionary(x => x, x => new Color(x.color.r, x.color.g, x.color.b, 0));
        yield return Core.Util.DoForDuration(0.8f, t => this.toFadeOut.ForEach(x => x.color = Color.Lerp(originalColors[x], fadedColors[x], t)), null);

        // Every left panel moves by the rightmost screen edge of the group, so the whole group
        // moves together.
        float slideLeftDistance = toSlideLeft.Max(t => Core.Util.ScreenRectForRectTransform(t, null).xMax);
        foreach (var rect in toSlideLeft)
        {
            StartCoroutine(MoveRectTransform(rect,
                                             new Vector2(rect.anchoredPosition.x - slideLeftDistance, rect.anchoredPosition.y),
                                             1.2f,
                                             easeOut));
        }

        // The distance from the leftmost panel's screen edge to the screen width.
        float slideRightDistance = Screen.width - toSlideRight.Min(t => Core.Util.ScreenRectForRectTransform(t, null).xMin);
        foreach (var rect in toSlideRight)
        {
            StartCoroutine(MoveRectTransform(rect,
                                             new Vector2(rect.anchoredPosition.x + slideRightDistance, rect.anchoredPosition.y),
                                             1.2f,
                                             easeOut));
        }

        // Screen y grows upward, so moving down by the highest top edge takes the group off the
        // bottom.
        float slideDownDistance = toSlideDown.Max(t => Core.Util.ScreenRectForRectTransform(t, null).yMax);
        foreach (var rect in toSlideDown)
        {
            StartCoroutine(MoveRectTransform(rect,
                                             new Vector2(rect.anchoredPosition.x, rect.anchoredPosition.y - slideDownDistance),
                                             1.2f,
                                             easeOut));
        }

        // The rows fade in one after another, each taking about a quarter second at four times
        // deltaTime.
        foreach (var item in new List<listItem_LevelUpStat> { hp, attack, defense, skill, speed, power })
        {
            float t3 = 0f;
            while (t3 < 1f)
            {
                t3 += Time.deltaTime * 4f;
                foreach (Image image2 in item.GetComponentsInChildren<Image>())
                {
                    // Both ends use the image's current RGB, so this sets alpha to t3. Color.Lerp
                    // clamps any overshoot above 1.
                    image2.color = Color.Lerp(new Color(image2.color.r, image2.color.g, image2.color.b, 0f), new Color(image2.color.r, image2.color.g, image2.color.b, 1f), t3);
                }
                yield return null;
            }
        }

        // Continues only after ButtonOkay sets the flag.
        yield return new WaitUntil(() => this.okayClicked);

        yield return Core.Util.DoForDuration(1.2f, t => model.transform.localScale = Vector3.LerpUnclamped(modelHighScale, modelStartScale, easeOut(t)), null);

        yield return Core.Util.DoForDuration(0.8f, t => this.toFadeOut.ForEach(x => x.color = Color.Lerp(fadedColors[x], originalColors[x], t)), null);

        // These slides are started but not awaited, so the coroutine ends while the panels are
        // still moving back.
        foreach (var rect in toSlideLeft)
        {
            StartCoroutine(MoveRectTransform(rect, originalPositions[rect], 1.2f, easeOut));
        }
        foreach (var rect in toSlideRight)
        {
            StartCoroutine(MoveRectTransform(rect, originalPositions[rect], 1.2f, easeOut));
        }
        foreach (var rect in toSlideDown)
        {
            StartCoroutine(MoveRectTransform(rect, originalPositions[rect], 1.2f, easeOut));
        }
    }

    /// <summary>
    /// endPos is widened from Vector2. The start position is read when the coroutine begins, not
    /// when it is created.
    /// </summary>
    private IEnumerator MoveRectTransform(RectTransform rt, Vector3 endPos, float duration, Func<float, float> timeFunc)
    {
        Vector2 startPos = rt.anchoredPosition;
        yield return Core.Util.DoForDuration(duration, t =>
        {
            rt.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, timeFunc(t));
        }, null);
    }

    public void ButtonOkay()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        this.okayClicked = true;
    }

    public void ChangeTopConfig()
    {
        // Does nothing when no village manager exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(stamina: false, accessories: true, coins: true, diamonds: true, gear: true, quests: true, relicHunt: true, re: false, speedUp: false, timer: false);
        }
    }
}
