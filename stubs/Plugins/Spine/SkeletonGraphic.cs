// Stand-in for spine-unity's SkeletonGraphic (Spine.Unity): the UI skeleton component, a
// MaskableGraphic as in Unity. Initialize (on Awake, or Initialize(true) to rebuild) builds the
// Skeleton and AnimationState from the data asset, sets initialSkinName and starts
// startingAnimation (startingLoop) on track 0; Update moves the state on by
// Time.deltaTime * timeScale. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public string startingAnimation;
        public bool startingLoop;
        public float timeScale = 1f;

        [NonSerialized] private Skeleton skeleton;
        [NonSerialized] private Spine.AnimationState state;
        [NonSerialized] private object builtFor;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return skeleton;
            }
        }

        public SkeletonData SkeletonData
        {
            get { return Skeleton.Data; }
        }

        public Spine.AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Initialize(false);
        }

        public void Initialize(bool overwrite)
        {
            if (!overwrite && state != null && ReferenceEquals(builtFor, this)) return;
            if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
            state = new Spine.AnimationState(skeletonDataAsset.GetAnimationStateData());
            builtFor = this;
            if (!string.IsNullOrEmpty(startingAnimation)) state.SetAnimation(0, startingAnimation, startingLoop);
        }

        protected virtual void Update()
        {
            if (state != null) state.Update(Time.deltaTime * timeScale);
        }
    }
}
