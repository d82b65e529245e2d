// Stand-in for Spine's runtime data classes (namespace Spine): SkeletonData, Animation,
// AnimationStateData, Event and EventData. The skeleton files are not here, so the data knows
// every animation asked of it: FindAnimation makes one of that name lasting DefaultDuration
// (1 s) unless one was already set up. An animation may carry events (time + name) that the
// AnimationState raises while it plays.
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        public const float DefaultDuration = 1f;

        public List<Animation> Animations { get; } = new List<Animation>();

        public Animation FindAnimation(string animationName)
        {
            if (string.IsNullOrEmpty(animationName)) return null;
            foreach (Animation a in Animations)
                if (a.Name == animationName) return a;
            Animation made = new Animation(animationName, DefaultDuration);
            Animations.Add(made);
            return made;
        }
    }

    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; set; }
        public float duration { get { return Duration; } }

        // The events keyed in this animation, in time order.
        public List<Event> Events { get; } = new List<Event>();
    }

    public class AnimationStateData
    {
        public AnimationStateData(SkeletonData skeletonData)
        {
            SkeletonData = skeletonData;
        }

        public SkeletonData SkeletonData { get; }
        public SkeletonData skeletonData { get { return SkeletonData; } }
    }

    public class EventData
    {
        public EventData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string name { get { return Name; } }
    }

    public class Event
    {
        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public float Time { get; }
        public EventData Data { get; }
    }
}
