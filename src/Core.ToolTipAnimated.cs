/*
 * Each time the object is enabled, resets its rect's scale and image colour to opaque white, then
 * plays a short DOTween scale shake.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ToolTipAnimated : GameMenu
{

    bool closingAnimPlaying = false;

    [SerializeField]
    RectTransform m_RectTransform;

    private void OnEnable()
    {
        closingAnimPlaying = false;
        m_RectTransform.localScale = Vector3.one;

        m_RectTransform.GetComponent<Image>().color = new Color(1, 1, 1, 1f);

        m_RectTransform.DOShakeScale(.3f, .2f, 10, 90);
    }



}
