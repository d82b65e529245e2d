// Stand-in for spine-unity's SkeletonAnimation (Spine.Unity): a SkeletonRenderer with an
// AnimationState that its Update moves on by Time.deltaTime * timeScale. AnimationName sets the
// animation of track 0 (with loop) and reads it back.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : SkeletonRenderer
    {
        [NonSerialized] public Spine.AnimationState state;
        [SerializeField] protected string _animationName;
        public bool loop;
        public float timeScale = 1f;

        public Spine.AnimationState AnimationState
        {
            get
            {
                if (state == null) Initialize(false);
                return state;
            }
        }

        public string AnimationName
        {
            get
            {
                TrackEntry current = state != null ? state.GetCurrent(0) : null;
                return current != null && current.Animation != null ? current.Animation.Name : null;
            }
            set
            {
                if (state == null) Initialize(false);
                _animationName = value;
                if (value == AnimationName) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        protected override void AfterBuild()
        {
            state = new Spine.AnimationState(skeletonDataAsset.GetAnimationStateData());
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        protected virtual void Update()
        {
            // Only time moves on here, whereas spine-unity's Update also applies the state to the
            // skeleton.
            if (state != null) state.Update(Time.deltaTime * timeScale);
        }
    }
}
