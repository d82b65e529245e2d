// Stand-in for DOTween's static DOTween class (DG.Tweening) and its update loop: running tweens
// advance once a frame on the engine's player loop (scaled time, or unscaled after SetUpdate(true)),
// land on their end value after their duration, then call OnComplete and OnKill. A tween whose
// target object was destroyed is killed. PlayerLoop.Reset drops every tween.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static void Init()
        {
            TweenRunner.Hook();
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            TweenRunner.Add(s);
            return s;
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenRunner.Add(new ValueTweener<Color>(null, () => getter(), v => setter(v), endValue, duration,
                Interp.Lerp, Interp.Add));
        }

        // Kills every running tween; complete = set their end values and call OnComplete first.
        public static int KillAll(bool complete = false)
        {
            List<Tween> all = TweenRunner.Snapshot();
            foreach (Tween t in all) t.Kill(complete);
            return all.Count;
        }

        // Drops every tween without calling anything.
        public static void Clear(bool destroy = false)
        {
            TweenRunner.Clear();
        }
    }

    internal static class TweenRunner
    {
        private static readonly List<Tween> running = new List<Tween>();
        private static bool hooked;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            PlayerLoop.OnFrame += Update;
            PlayerLoop.OnReset += Clear;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Hook();
            running.Add(t);
            return t;
        }

        internal static void Remove(Tween t)
        {
            running.Remove(t);
        }

        internal static List<Tween> Snapshot()
        {
            return new List<Tween>(running);
        }

        internal static void Clear()
        {
            foreach (Tween t in running) t.active = false;
            running.Clear();
        }

        // Kills the running tweens whose target is this object.
        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in Snapshot())
            {
                if (t.active && ReferenceEquals(t.target, target))
                {
                    t.Kill(complete);
                    n++;
                }
            }
            return n;
        }

        private static void Update()
        {
            foreach (Tween t in Snapshot())
            {
                if (!t.active || !running.Contains(t)) continue;
                if (t.TargetDestroyed)
                {
                    t.Kill(false);
                    continue;
                }
                float dt = t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (t.Advance(dt))
                {
                    if (t.onComplete != null) t.onComplete();
                    t.Kill(false);
                }
            }
        }
    }

    // Linear interpolation and addition for the value types tweens move.
    internal static class Interp
    {
        internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        internal static float Add(float a, float b) { return a + b; }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        internal static Vector2 Add(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
        internal static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        internal static Color Lerp(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }
        internal static Color Add(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }

        internal static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return Quaternion.Slerp(a, b, t); }

        internal static float Snap(float v, bool snapping) { return snapping ? (float)System.Math.Round(v) : v; }
        internal static Vector2 Snap(Vector2 v, bool snapping) { return snapping ? new Vector2(Snap(v.x, true), Snap(v.y, true)) : v; }
        internal static Vector3 Snap(Vector3 v, bool snapping) { return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v; }
    }
}
