/*
 * Drives a health bar that tracks a world target on screen. Heal and Damage, called directly or
 * through SetCurrentHealth, clamp the change, update the numeric text at once, flash the border
 * and record the fraction of the bar still to animate. Update keeps the bar over the target and
 * scales it by how large one world unit looks at the target compared with mFullScaleDstance in
 * front of the camera. Once the first half of the border flash has passed, Update moves the fill
 * by at most mHealthChangeRate of the bar per frame. Pending gain and pending loss are netted, so
 * at most one of them is positive after a Heal or Damage.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HealthBarBehaviour : MonoBehaviour
{
    public Transform        mTargetTransform;
    public GameObject       mHealthImage;
    public GameObject       mMissingHealthImage;
    public GameObject       mHealthText;
    public GameObject       mBorderImage;

	public Vector3			mOffset = Vector3.zero;
    public float mHealthChangeRate = 0.01f;
    public float mBorderFlashTime = 0.5f;
    public float mFullScaleDstance = 10.0f;

    private float mCurrentHealth;
    private float mBorderFlashTimer = -1.0f;
    private float mPercentHealthGained = -1.0f;
    private float mPercentHealthLost = -1.0f;
    private float mMaximumHealth = 100.0f;

	public void SetMaximumHealth(float amount)
	{
        // Keeps the same fraction of the maximum: going from 100 to 200 with 40 current gives a
        // ratio of 2 and a current of 80. Neither the text nor the fill is updated here.
        float ratio = amount / mMaximumHealth;
        mMaximumHealth = amount;
        mCurrentHealth = mCurrentHealth * ratio;
    }

	public void SetCurrentHealth(float amount)
	{
        // Routes the difference through Heal or Damage so it gets the same clamping, animation and
        // flash. An equal value does nothing, not even a text refresh.
        if(mCurrentHealth < amount)
        {
            Heal(amount - mCurrentHealth);
        }
        else if(mCurrentHealth > amount)
        {
            Damage(mCurrentHealth - amount);
        }
    }

	public void Heal(float amount)
	{
        Text healthText = mHealthText.GetComponent<Text>();

        // Stops health from going over the maximum: at 90 of 100, a heal of 25 becomes 10.
        amount = Mathf.Min(mMaximumHealth - mCurrentHealth, amount);

        // Adds to any fill still pending. The -1 sentinel is cancelled by the Max with the fresh
        // fraction.
        mPercentHealthGained = Mathf.Max(amount / mMaximumHealth, mPercentHealthGained + amount / mMaximumHealth);
        // Nets the new gain against any pending loss. With 0.3 lost pending, a 0.1 heal gives
        // gained -0.2, so lost becomes 0.2. A 0.5 heal would instead leave gained at 0.2 and put
        // lost back to the -1 sentinel.
        if(mPercentHealthLost > 0.0f)
        {
            mPercentHealthGained -= mPercentHealthLost;
            mPercentHealthLost = mPercentHealthGained < 0 ? -mPercentHealthGained : -1.0f;
        }

        mCurrentHealth += amount;
        
        // The 00 format pads and rounds to at least two integer digits, so 7.4 of 100 shows as 07
        // / 100.
        healthText.text = String.Format("{0:00} / {1:00}", mCurrentHealth, mMaximumHealth);

        // Green flash. The fill animation in Update waits until the first half of this flash has
        // run out.
        FlashBorder(0.0f, 0.75f, 0.0f);
    }

    public void Damage(float amount)
	{
        Text healthText = mHealthText.GetComponent<Text>();

        // Stops health from going below zero.
        amount = Mathf.Min(mCurrentHealth, amount);

        // Same netting as in Heal with gain and loss swapped. Here the Max overrides the -1
        // sentinel in mPercentHealthLost.
        mPercentHealthLost = Mathf.Max(amount / mMaximumHealth, mPercentHealthLost + amount / mMaximumHealth);
        if(mPercentHealthGained > 0.0f)
        {
            mPercentHealthLost -= mPercentHealthGained;
            mPercentHealthGained = mPercentHealthLost < 0 ? -mPercentHealthLost : -1.0f;
        }

        mCurrentHealth -= amount;

        healthText.text = String.Format("{0:00} / {1:00}", mCurrentHealth, mMaximumHealth);

        // Red flash.
        FlashBorder(0.75f, 0.0f, 0.0f);
    }
    
    private void FlashBorder(float r, float g, float b)
    {
        Image borderImage = mBorderImage.GetComponent<Image>();

        // Half the flash time fades the border to the given colour. Update counts this timer down
        // and then fades back to white over the other half. Alpha is left unchanged because
        // useAlpha is false.
        mBorderFlashTimer = mBorderFlashTime / 2;

        borderImage.CrossFadeColor(new Color(r, g, b), mBorderFlashTime / 2, false, false);
    }

    void Awake()
    {
        // Starts full. A later SetMaximumHealth scales this value along with the maximum.
        mCurrentHealth = mMaximumHealth;
    }

    void Update()
    {
        RectTransform     rectTransform       = GetComponent<RectTransform>();

        RectTransform     healthTransform     = mHealthImage.GetComponent<RectTransform>();
        Image             healthImage         = mHealthImage.GetComponent<Image>();

        RectTransform     missingTransform    = mMissingHealthImage.GetComponent<RectTransform>();

        Image             borderImage         = mBorderImage.GetComponent<Image>();

        // Without a target the bar keeps its current position and scale.
        if (mTargetTransform != null)
        {
            // The offset is added in world space before the point is projected to the screen.
            rectTransform.position = Camera.main.WorldToScreenPoint(mTargetTransform.position + mOffset);

			Vector3 firstPointInScreen = Camera.main.WorldToScreenPoint(mTargetTransform.position);
			Vector3 secondPointInScreen = Camera.main.WorldToScreenPoint(mTargetTransform.position + Camera.main.transform.right);

			Vector3 firstPointFullDistance = Camera.main.WorldToScreenPoint(Camera.main.transform.position + mFullScaleDstance * Camera.main.transform.forward);
			Vector3 secondPointFullDistance = Camera.main.WorldToScreenPoint(Camera.main.transform.position + mFullScaleDstance * Camera.main.transform.forward + Camera.main.transform.right);

			// Ratio of the on-screen length of one camera-right unit at the target to that of the
			// same unit at mFullScaleDstance ahead of the camera. With a perspective camera, a
			// target twice that far gives about 0.5, and a nearer one gives more than 1.
			var scaleAmount = Vector3.Distance(firstPointInScreen, secondPointInScreen) / Vector3.Distance(firstPointFullDistance, secondPointFullDistance);

            rectTransform.localScale = new Vector3(scaleAmount, scaleAmount, 1.0f);
        }

        // The fill stays still while the first half of a flash runs. When the timer drops below
        // zero, the border fades back to white and the -1 sentinel lets the else branch run from
        // the next frame on.
        if(mBorderFlashTimer > 0.0f)
        {
            mBorderFlashTimer -= Time.deltaTime;
            if(mBorderFlashTimer < 0.0f)
            {
                borderImage.CrossFadeColor(new Color(1.0f, 1.0f, 1.0f), mBorderFlashTime / 2, false, false);

                mBorderFlashTimer = -1.0f;
            }
        }
        else
        {
            // Gains are animated before losses. With the default rate of 0.01, a 0.3 gain takes
            // about 30 frames. The last, smaller step uses the remainder and resets the sentinel.
            if(mPercentHealthGained > 0.0f)
            {
                float currentChange = mHealthChangeRate;
                if(mPercentHealthGained < currentChange)
                {
                    currentChange = mPercentHealthGained;
                    mPercentHealthGained = -1.0f;
                }
                else
                {
                    mPercentHealthGained -= currentChange;
                }

                // The colour shifts toward green by the same step that the fill grows. The
                // missing-health image's width serves as the full bar width, so a 0.01 step on a
                // 200-wide image moves the fill's right edge by 2.
                healthImage.color += new Color(-currentChange, currentChange, 0.0f);
                healthTransform.offsetMax += new Vector2((float)(currentChange * missingTransform.rect.width), 0.0f);
            }
            else if(mPercentHealthLost > 0.0f)
            {
                float currentChange = mHealthChangeRate;
                if(mPercentHealthLost < currentChange)
                {
                    currentChange = mPercentHealthLost;
                    mPercentHealthLost = -1.0f;
                }
                else
                {
                    mPercentHealthLost -= currentChange;
                }

                healthImage.color += new Color(currentChange, -currentChange, 0.0f);
                healthTransform.offsetMax -= new Vector2((float)(currentChange * missingTransform.rect.width), 0.0f);
            }
        }
    }
}
