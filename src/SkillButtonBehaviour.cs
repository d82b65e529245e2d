/*
 * Skill button that shrinks toward mPressedScale while held and reports clicks and long presses.
 * OnPointerDown records the unscaled press time and starts the press tween. Update fires
 * onLongPress once mLongPressDuration has passed, and OnPointerUp fires onClick with a sound only
 * if the button is still pressed. Leaving the button cancels both.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillButtonBehaviour : Selectable
{
    public Transform                    mIconMask                       = null;
    public RectTransform                mRectTransform                  = null;
    public SkillUnuseablePanel          m_SkillUnuseablePanel           = null;
    public Button.ButtonClickedEvent    onClick                         = null;
    public Button.ButtonClickedEvent    onLongPress                     = null;

    public SpriteSwapper                mSprite                         = null;

    private Tweener                     mCurrentTween;
    private float                       mPressDuration;
    private Vector3                     mPressedScale;
    private bool                        mPressed;
    private float                       mLongPressDuration              = 0.5f;
    /// <summary>
    /// PositiveInfinity means no press is being timed, because the current time minus infinity is
    /// never above the threshold.
    /// </summary>
    private float                       mTimeOfPress                    = float.PositiveInfinity;


    public void AddListener_onClick(UnityAction call)
    {
        onClick.AddListener(call);
    }


    public void AddListener_onLongPress(UnityAction call)
    {
        onLongPress.AddListener(call);
    }


    public void SetPressDuration(float duration)
    {
        mPressDuration  = duration;
    }


    public void SetPressedScale(Vector3 scale)
    {
        mPressedScale   = scale;
    }


    public void ButtonInvokeLongPress()
    {
        onLongPress.Invoke();
    }


    public void Update()
    {
        float       current                 = Time.unscaledTime;

        // With the 0.5 default, a press at 10.0 s fires on the first frame after 10.5 s. Resetting
        // the time makes it fire once per press. A long press does not clear mPressed, so
        // releasing afterwards still counts as a click.
        if (current - mTimeOfPress > mLongPressDuration)
        {
            mTimeOfPress                    = float.PositiveInfinity;

            onLongPress.Invoke();
        }
    }


    public override void OnPointerDown(PointerEventData eventData)
    {
        // A disabled button or a non-left pointer button starts no press and releases any press in
        // progress.
        if (!interactable || eventData.button != PointerEventData.InputButton.Left)
        {
            if (mPressed)
            {
                UnPress();
            }

            return;
        }
        else
        {
            mTimeOfPress                    = Time.unscaledTime;
        }

        Press();

        base.OnPointerDown(eventData);
    }

    
    public override void OnPointerExit(PointerEventData eventData)
    {
        mTimeOfPress                        = float.PositiveInfinity;

        if (mPressed)
        {
            UnPress();
        }

        base.OnPointerExit(eventData);
    }


    public override void OnPointerUp(PointerEventData eventData)
    {
        mTimeOfPress                        = float.PositiveInfinity;

        // A release after the pointer has left, or without a valid press, plays no sound, fires no
        // click and skips the base handler.
        if (!mPressed)
        {
            return;
        }

        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_SKILL);

        onClick.Invoke();

        UnPress();

        base.OnPointerUp(eventData);
    }


    private void Press()
    {
        mPressed = true;

        // mCurrentTween is cleared when the tween ends, which tells UnPress whether the press-in
        // tween is still running.
        mCurrentTween = mRectTransform.DOScale(mPressedScale, mPressDuration).OnComplete(() =>
        {
            mCurrentTween = null;
        });
    }


    private void UnPress()
    {
        mPressed = false;

        // If the press-in has finished, the button scales back to one at once. Otherwise the
        // running tween's completion callback is set to start the scale-back, so the shrink is
        // always completed first.
        if (mCurrentTween == null)
        {
            mCurrentTween               = mRectTransform.DOScale(Vector3.one, mPressDuration).OnComplete(() =>
                                          {
                                              mCurrentTween   = null;
                                          });
        }
        else
        {
            mCurrentTween.OnComplete
            (
                () =>
                {
                    mCurrentTween   = mRectTransform.DOScale(Vector3.one, mPressDuration).OnComplete(() =>
                                      {
                                          mCurrentTween   = null;
                                      });
                });
        }
    }
}
