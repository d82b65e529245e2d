/*
 * Pulses the selection outline by chaining scale tweens. Whenever no tween is running, Update
 * starts one that either grows the outline or returns it to 1, and the tween clears mTweener when
 * it completes.
 */
using DG.Tweening;
using UnityEngine;

public class SelectedSkillBehaviour : MonoBehaviour
{
    public  RectTransform               mOutline;
    public  RectTransform               mRectTransform;

    public float                        mPulseInterval                  = 0.5f;
    public float                        mPulseAmount                    = 0.2f;

    private Tweener                     mTweener;


    void Start()
    {
        
    }


    void Update()
    {
        if (mTweener == null)
        {
            float     endValue          = 1.0f;
            Ease      easeType          = Ease.OutSine;

            // Midpoint test: with the default 0.2, a scale below 1.1 grows to 1.2 with an ease-in,
            // and a larger scale shrinks back to 1.
            if (mOutline.localScale.x < 1.0f + mPulseAmount / 2)
            {
                easeType                = Ease.InSine;
                endValue               += mPulseAmount;
            }

            mTweener                    = mOutline.DOScale(new Vector3(endValue, endValue, 1.0f), mPulseInterval).OnComplete(() =>
            {
                mTweener                = null;
            }).SetEase(easeType);
        }
    }
}
