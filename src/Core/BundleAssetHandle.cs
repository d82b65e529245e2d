using UnityEngine;

namespace Core
{
    /// <summary>
    /// What an asynchronous asset load hands back (ABM, StreamingBundlesManager): done once the
    /// asset's bundle has loaded or failed; asset is then the asset, or null. A coroutine can yield it.
    /// </summary>
    public class BundleAssetHandle<T> : CustomYieldInstruction where T : Object
    {
        bool m_Done;

        public T asset { get; private set; }

        public bool IsDone()
        {
            return m_Done;
        }

        public override bool keepWaiting
        {
            get { return !m_Done; }
        }

        internal void Complete(T loaded)
        {
            asset = loaded;
            m_Done = true;
        }
    }
}
