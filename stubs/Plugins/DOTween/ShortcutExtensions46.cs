// Stand-in for DOTween's UI shortcuts, ShortcutExtensions46 (DG.Tweening): fades and colours on
// CanvasGroup and Graphic (Image, Text...), anchored position and size on RectTransform.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Builds linear tweens that move a CanvasGroup's alpha, a Graphic's alpha or colour, or a
    /// RectTransform's anchored position or size toward an end value, rounding each component when
    /// snapping is set.
    /// </summary>
    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenRunner.Add(new ValueTweener<float>(target, () => target.alpha,
                v => target.alpha = v, endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenRunner.Add(new ValueTweener<float>(target, () => target.color.a,
                v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return TweenRunner.Add(new ValueTweener<Color>(target, () => target.color,
                v => target.color = v, endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenRunner.Add(new ValueTweener<Vector2>(target, () => target.anchoredPosition,
                v => target.anchoredPosition = Interp.Snap(v, snapping), endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenRunner.Add(new ValueTweener<Vector2>(target, () => target.sizeDelta,
                v => target.sizeDelta = Interp.Snap(v, snapping), endValue, duration, Interp.Lerp, Interp.Add));
        }
    }
}
