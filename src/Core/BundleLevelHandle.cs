using UnityEngine;

namespace Core
{
    /// <summary>
    /// What a scene load from a bundle hands back: done once the scene has loaded, or the load
    /// failed (the error is logged). A coroutine can yield it.
    /// </summary>
    public class BundleLevelHandle : CustomYieldInstruction
    {
        bool m_Done;

        public bool IsDone()
        {
            return m_Done;
        }

        public override bool keepWaiting
        {
            get { return !m_Done; }
        }

        internal void Complete()
        {
            m_Done = true;
        }
    }
}
