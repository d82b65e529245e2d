// Stand-in for spine-unity's SkeletonDataAsset (Spine.Unity): the ScriptableObject a skeleton
// component reads its data from. It hands out one SkeletonData and one AnimationStateData (see
// SkeletonData.cs: the data knows every animation asked of it).
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        [NonSerialized] private SkeletonData skeletonData;
        [NonSerialized] private AnimationStateData stateData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null) skeletonData = new SkeletonData();
            return skeletonData;
        }

        public AnimationStateData GetAnimationStateData()
        {
            if (stateData == null) stateData = new AnimationStateData(GetSkeletonData(true));
            return stateData;
        }
    }
}
