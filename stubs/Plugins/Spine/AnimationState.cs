// Stand-in for Spine's AnimationState (namespace Spine): tracks of animations set or queued by
// name. Update(delta) moves them on: an animation completes after its duration (a looping one
// once each cycle) and raises Complete, a non-looping one then raises End; a queued animation
// starts once the one before it reaches its delay (delay <= 0: its end plus the delay). Events
// the animation carries are raised as their time passes. The skeleton components call Update
// every frame.
using System.Collections.Generic;

namespace Spine
{
    /// <summary>
    /// Only timing and callbacks are kept here, with no Apply(Skeleton) and no mixing, so unlike
    /// Spine's class it never poses a bone.
    /// </summary>
    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Spine.Event e);

        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            Data = data;
        }

        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1f;

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event CompleteDelegate Complete;
        public event EventDelegate Event;

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // Spine throws ArgumentException when no animation has that name, but this stub never
            // checks FindAnimation's result and builds the entry with it, and Advance then skips
            // events because Animation is null.
            return SetAnimation(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            TrackEntry entry = new TrackEntry(trackIndex, animation, loop, 0f);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = new TrackEntry(trackIndex, Data.SkeletonData.FindAnimation(animationName), loop, delay);
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.next != null) last = last.next;
            last.next = entry;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null) return;
            tracks[trackIndex] = null;
            EndEntry(current);
        }

        public void ClearTracks()
        {
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
        }

        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry entry = tracks[i];
                if (entry == null) continue;
                Advance(entry, delta * entry.TimeScale);
                if (tracks[i] != entry) continue;       // a callback changed the track
                TrackEntry next = entry.next;
                if (next == null) continue;
                float startAt = next.Delay > 0f ? next.Delay : entry.EndTime + next.Delay;
                if (entry.Time >= startAt) SetCurrent(i, next);
            }
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex) tracks.Add(null);
            TrackEntry old = tracks[trackIndex];
            tracks[trackIndex] = entry;
            if (old != null && old != entry) EndEntry(old);
            if (Start != null) Start(this, trackIndex);
        }

        private void EndEntry(TrackEntry entry)
        {
            if (entry.ended) return;
            entry.ended = true;
            entry.RaiseEnd(this);
            if (End != null) End(this, entry.TrackIndex);
        }

        private void Advance(TrackEntry entry, float delta)
        {
            entry.Time += delta;
            float length = entry.EndTime;
            while (true)
            {
                if (!entry.Loop && entry.completedLoops > 0) return;
                float local = entry.Time - (entry.Loop ? entry.completedLoops * length : 0f);
                List<Event> events = entry.Animation != null ? entry.Animation.Events : null;
                while (events != null && entry.nextEvent < events.Count && events[entry.nextEvent].Time <= local
                       && events[entry.nextEvent].Time <= length)
                {
                    Spine.Event e = events[entry.nextEvent++];
                    if (Event != null) Event(this, entry.TrackIndex, e);
                }
                if (local < length) return;
                entry.completedLoops++;
                entry.nextEvent = 0;
                entry.RaiseComplete(this, entry.completedLoops);
                if (Complete != null) Complete(this, entry.TrackIndex, entry.completedLoops);
                if (!entry.Loop)
                {
                    EndEntry(entry);
                    return;
                }
                if (length <= 0f) return;
            }
        }
    }
}
