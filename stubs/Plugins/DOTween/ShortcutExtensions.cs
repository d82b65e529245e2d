// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): tweens on a Transform's position,
// scale and rotation, and DOKill on any component. The shake only returns to the start scale.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return TweenRunner.Add(new ValueTweener<Vector3>(target, () => target.position,
                v => target.position = Interp.Snap(v, snapping), endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenRunner.Add(new ValueTweener<Vector3>(target, () => target.localScale,
                v => target.localScale = v, endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenRunner.Add(new ValueTweener<float>(target, () => target.localPosition.x,
                v => { Vector3 p = target.localPosition; p.x = Interp.Snap(v, snapping); target.localPosition = p; },
                endValue, duration, Interp.Lerp, Interp.Add));
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return TweenRunner.Add(new ValueTweener<float>(target, () => target.localPosition.y,
                v => { Vector3 p = target.localPosition; p.y = Interp.Snap(v, snapping); target.localPosition = p; },
                endValue, duration, Interp.Lerp, Interp.Add));
        }

        // Turns the transform to face the point; with an axis constraint only that axis turns.
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration,
            AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            return TweenRunner.Add(new ValueTweener<Quaternion>(target, () => target.rotation,
                v => target.rotation = v, target.rotation, duration, Interp.Lerp, null,
                start =>
                {
                    Vector3 dir = towards - target.position;
                    if (dir.sqrMagnitude < 1e-10f) return start;
                    Vector3 look = Quaternion.LookRotation(dir, up ?? Vector3.up).eulerAngles;
                    Vector3 now = start.eulerAngles;
                    switch (axisConstraint)
                    {
                        case AxisConstraint.X: return Quaternion.Euler(look.x, now.y, now.z);
                        case AxisConstraint.Y: return Quaternion.Euler(now.x, look.y, now.z);
                        case AxisConstraint.Z: return Quaternion.Euler(now.x, now.y, look.z);
                        default: return Quaternion.Euler(look);
                    }
                }));
        }

        /// <summary>
        /// The mode argument is ignored, so every rotation goes straight to the Euler end value,
        /// unlike DOTween, where FastBeyond360, WorldAxisAdd and LocalAxisAdd allow turns past 360
        /// degrees or add to the current rotation.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return TweenRunner.Add(new ValueTweener<Quaternion>(target, () => target.rotation,
                v => target.rotation = v, Quaternion.Euler(endValue), duration, Interp.Lerp, null));
        }

        // Nothing is drawn, so the shake ends where it began: the scale goes back to its start value.
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool fadeOut = true)
        {
            // Strength, vibrato, randomness and fadeOut are ignored here, while DOTween uses them
            // to shape the shake.
            return TweenRunner.Add(new ValueTweener<Vector3>(target, () => target.localScale,
                v => target.localScale = v, Vector3.zero, duration, Interp.Lerp, null, start => start));
        }

        // Kills the tweens running on this component (not those inside sequences).
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenRunner.KillTarget(target, complete);
        }
    }
}
