// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening) and the small enums and
// delegates the game names: a tween moves one value from where it is when it starts to its end
// value over its duration (linear; the ease is kept but not applied), on the engine's player loop.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InCubic,
        OutCubic,
        InOutCubic,
        InExpo,
    }

    public enum RotateMode
    {
        Fast,
    }

    public enum AxisConstraint
    {
        None,
        X,
        Y,
        Z,
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal int loops = 1;            // -1 = until killed
        internal int completedLoops;
        internal float elapsed;            // time within the current loop
        internal bool ignoreTimeScale;     // SetUpdate(true)
        internal bool isRelative;
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;
        internal bool started;
        internal bool completed;
        internal bool active = true;
        internal Sequence owner;           // set when appended to a sequence

        // Called once, when the tween first runs: takes the start value.
        internal virtual void Begin() { }

        // Puts the value where it is at this time of the loop (0..duration).
        internal abstract void ApplyAt(float time);

        // A new loop starts (sequences rewind their parts).
        internal virtual void RestartLoop() { }

        internal virtual bool TargetDestroyed
        {
            get
            {
                UnityEngine.Object o = target as UnityEngine.Object;
                return !ReferenceEquals(o, null) && o == null;
            }
        }

        internal void EnsureStarted()
        {
            if (started) return;
            started = true;
            Begin();
        }

        // Moves the tween on by dt; true once every loop is done.
        internal bool Advance(float dt)
        {
            EnsureStarted();
            elapsed += dt;
            while (true)
            {
                if (elapsed < duration)
                {
                    ApplyAt(elapsed);
                    return false;
                }
                ApplyAt(duration);
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    completed = true;
                    return true;
                }
                if (duration <= 0f)
                {
                    elapsed = 0f;
                    RestartLoop();
                    return false;
                }
                elapsed -= duration;
                RestartLoop();
            }
        }

        // Jumps to the end value and calls OnComplete.
        internal void Complete()
        {
            if (completed) return;
            EnsureStarted();
            ApplyAt(duration);
            completed = true;
            if (onComplete != null) onComplete();
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete) Complete();
            active = false;
            TweenRunner.Remove(this);
            if (onKill != null) onKill();
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // A tween of one value of type T through a getter and a setter.
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly Func<T, T, T> add;
        private readonly Func<T, T> endFromStart;   // end value worked out from the start value
        private T startValue;
        private T endValue;

        internal ValueTweener(object target, Func<T> getter, Action<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T> endFromStart = null)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.add = add;
            this.endFromStart = endFromStart;
        }

        internal override void Begin()
        {
            startValue = getter();
            if (endFromStart != null) endValue = endFromStart(startValue);
            else if (isRelative && add != null) endValue = add(startValue, endValue);
        }

        internal override void ApplyAt(float time)
        {
            float f = duration > 0f ? Math.Min(Math.Max(time / duration, 0f), 1f) : 1f;
            setter(f >= 1f ? endValue : lerp(startValue, endValue, f));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> parts = new List<Tween>();
        private readonly List<float> starts = new List<float>();

        internal Sequence() { }

        internal void AppendPart(Tween t)
        {
            TweenRunner.Remove(t);
            t.owner = this;
            parts.Add(t);
            starts.Add(duration);
            duration += t.duration;
        }

        internal void AppendGap(float interval)
        {
            duration += interval;
        }

        internal override bool TargetDestroyed
        {
            get
            {
                foreach (Tween t in parts)
                    if (t.TargetDestroyed) return true;
                return false;
            }
        }

        internal override void ApplyAt(float time)
        {
            for (int i = 0; i < parts.Count; i++)
            {
                Tween t = parts[i];
                if (t.completed || !t.active || time < starts[i]) continue;
                t.EnsureStarted();
                float local = Math.Min(time - starts[i], t.duration);
                t.ApplyAt(local);
                if (local >= t.duration)
                {
                    t.completed = true;
                    if (t.onComplete != null) t.onComplete();
                }
            }
        }

        internal override void RestartLoop()
        {
            foreach (Tween t in parts) t.completed = false;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
