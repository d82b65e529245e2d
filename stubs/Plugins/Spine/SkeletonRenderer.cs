// Stand-in for spine-unity's SkeletonRenderer (Spine.Unity): the component that builds a Skeleton
// from its SkeletonDataAsset (on Awake, or Initialize(true) to rebuild), sets initialSkinName on it
// and raises OnRebuild. Nothing is drawn. A missing data asset is replaced by a blank one.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        [NonSerialized] public Skeleton skeleton;

        // The component the skeleton was built for: a clone made by Instantiate builds its own.
        [NonSerialized] private object builtFor;

        public event SkeletonRendererDelegate OnRebuild;

        protected virtual void Awake()
        {
            Initialize(false);
        }

        public virtual void Initialize(bool overwrite)
        {
            if (!overwrite && skeleton != null && ReferenceEquals(builtFor, this)) return;
            if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            if (!string.IsNullOrEmpty(initialSkinName)) skeleton.SetSkin(initialSkinName);
            builtFor = this;
            AfterBuild();
            if (OnRebuild != null) OnRebuild(this);
        }

        // Subclasses set up their animation state here.
        protected virtual void AfterBuild() { }
    }
}
