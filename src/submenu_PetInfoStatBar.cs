using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pet info screen's pet stat bar that sets up and graphically displays stats
/// of the current pet selected. Used in a list to display all the stats of the
/// pet.
/// </summary>
public class submenu_PetInfoStatBar : MonoBehaviour
{
    public Text                    text;         // The text that displays the stat name and number
    public RectTransform           bar;          // The bar image representing the stat value
    public SpriteSwapper           icon;         // The icon of the stat

    public RectTransform           fill;         // The RectTransform of the fill of the statbar equal to the current/max stat value ratio

    public SkeletonGraphic         flashLeft;    // The left flash fx used when the pet stat is upgraded
    public SkeletonGraphic         flashMid;     // The mid flash fx used when the pet stat is upgraded
    public SkeletonGraphic         flashRight;   // The right flash fx used when the pet stat is upgraded

    public TooltipButton tooltipButton;          // The tooltip button, in case we don't have a pet assigned at the moment

    public Pet                     pet;          // Current pet that is assigned to stat

    public static float            barMaxWidth = 240f; // Width of bar for the highest possible max stat
    public static float            barMinWidth = 120f; // Base width of bar

    private float                  lastAmount = -1f;   // Save last amount of stat for Flash

    /// <summary>
    /// Sets up the stat bar with the pet and the stat information.
    /// </summary>
    /// <param name="pet"></param>
    /// <param name="stat"></param>
    public void Setup(Pet pet, Pet.Stat stat)
    {
        if (pet != null)
        {
            // The flash only plays when the same pet instance is set up again, not when a
            // different pet is first shown.
            bool shouldFX = this.pet == pet; // To make fx appear only if pet is not fresh
            this.pet = pet;
            this.gameObject.SetActive(true);
            this.icon.SetSprite(stat.icon, false);
            float amount = stat.amount;
            // lastAmount starts at -1, so any first amount counts as a gain, but shouldFX blocks
            // the flash in that case.
            bool levelRaised = amount > lastAmount; // Raised level, = gain
            lastAmount = amount;
            // Percent stats are stored as fractions, e.g. 0.15 displays as "+15%".
            this.text.text = "+" + Mathf.RoundToInt((stat.isPercent ? (amount * 100f) : amount)).ToString() + (stat.isPercent ? "%" : "") + " " + stat.statBarName;
            
            Vector2 sizeDelta = this.bar.sizeDelta; // Calculate and set the bar width
            float barWidthMod = (barMaxWidth - barMinWidth);
            // The bar width scales with the stat's maximum against the legendary primary maximum,
            // e.g. a max of half that value gives 120 + 0.5 * 120 = 180.
            sizeDelta.x = barMinWidth + stat.maxAmount / stat.maxAmountForLegendaryPrimary * barWidthMod;
            this.bar.sizeDelta = sizeDelta;
            
            Vector3 fillScale = this.fill.localScale;
            // Fill is the current/max ratio; a maxAmount of zero would give an undefined scale.
            fillScale.x = (stat.amount / stat.maxAmount);
            bool full = stat.amount == stat.maxAmount; // Full progress bar check

            this.fill.localScale = fillScale;
            // The middle flash stretches to the bar, e.g. a width of 180 gives (180 - 26) / 41.5 ≈
            // 3.71.
            this.flashMid.transform.localScale = new Vector3((sizeDelta.x - 26f) / 41.5f, 1f, 1f);
            // Any running flash is reset before a new one may start.
            this.HideFX();
            if(shouldFX && levelRaised)
            {
                Flash(full);
            }
            this.tooltipButton.SetTooltip(stat.tooltipIDForPetStatType);
        }
        else
        {
            SetupWithoutPet(stat);
        }
    }

    /// <summary>
    /// Sets up the stat bar with no pet and the stat information of the pet that it will look like.
    /// </summary>
    /// <param name="stat"></param>
    private void SetupWithoutPet(Pet.Stat stat)
    {
        pet = null;
        var stubAmount = 0f;
        this.text.text = "+" + Mathf.RoundToInt((stat.isPercent ? (stubAmount * 100f) : stubAmount)).ToString() + (stat.isPercent ? "%" : "") + " " + stat.statBarName;
        Vector3 fillScale = fill.localScale;
        // Only the text, fill and tooltip are reset; the bar width and icon keep the last pet's
        // values.
        fillScale.x = 0; // Empty bar
        fill.localScale = fillScale;
        tooltipButton.SetTooltip(stat.tooltipIDForPetStatType);
    }

    // Sets up skeleton animation to flash, part by part (i.e. Left, Mid, Right)
    private void Flash(bool full)
    {
        List<SkeletonGraphic> flashes = new List<SkeletonGraphic>
        {
            this.flashLeft,
            this.flashMid,
            this.flashRight
        };
        // Show flash FX
        foreach (SkeletonGraphic flash in flashes)
        {
            flash.gameObject.SetActive(true);
        }

        this.flashLeft.AnimationState.SetAnimation(0, "Bar", false);
        this.flashLeft.AnimationState.Update(0f);
        this.flashMid.AnimationState.SetAnimation(0, "Bar", false);
        this.flashMid.AnimationState.Update(0f);
        // Only the right piece uses a different animation when the bar is full, and its duration
        // times the hide for all three pieces.
        this.flashRight.AnimationState.SetAnimation(0, full ? "Bar_Full" : "Bar", false);
        this.flashRight.AnimationState.Update(0f);
        Spine.TrackEntry current = this.flashRight.AnimationState.GetCurrent(0);
        base.Invoke("HideFX", current.animation.duration / current.timeScale);
    }

    // Turn off flash fx
    private void HideFX()
    {
        List<SkeletonGraphic> flashes = new List<SkeletonGraphic>
        {
            this.flashLeft,
            this.flashMid,
            this.flashRight
        };
        foreach (SkeletonGraphic flash in flashes)
        {
            flash.gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        // Stops a pending HideFX so it does not fire on a disabled bar.
        base.CancelInvoke();
    }

}
