// Stand-in for Spine's TrackEntry (namespace Spine): one animation playing on a track, with its
// time, end time (the animation's duration), loop flag and time scale.
namespace Spine
{
    public class TrackEntry
    {
        internal TrackEntry next;          // queued by AddAnimation
        internal int completedLoops;
        internal int nextEvent;            // index of the next event of this loop
        internal bool ended;

        internal TrackEntry(int trackIndex, Animation animation, bool loop, float delay)
        {
            TrackIndex = trackIndex;
            Animation = animation;
            Loop = loop;
            Delay = delay;
            EndTime = animation != null ? animation.Duration : 0f;
        }

        public int TrackIndex { get; }
        public Animation Animation { get; }
        public Animation animation { get { return Animation; } }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float timeScale { get { return TimeScale; } set { TimeScale = value; } }
        public float Time { get; set; }
        public float EndTime { get; set; }

        public event AnimationState.StartEndDelegate End;
        public event AnimationState.CompleteDelegate Complete;

        internal void RaiseEnd(AnimationState state)
        {
            if (End != null) End(state, TrackIndex);
        }

        internal void RaiseComplete(AnimationState state, int loopCount)
        {
            if (Complete != null) Complete(state, TrackIndex, loopCount);
        }
    }
}
