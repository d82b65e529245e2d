using System.Collections.Generic;
using System.Linq;

namespace Core
{
    /// <summary>
    /// What ABM.LoadBundleList hands back: done once none of the bundles (nor their dependencies)
    /// is still downloading or waiting, each loaded or failed.
    /// </summary>
    public class BundleListHandle
    {
        readonly ABM m_ABM;
        readonly List<string> m_AssetBundleNames;

        public BundleListHandle(ABM abm, List<string> assetBundleNames)
        {
            m_ABM = abm;
            m_AssetBundleNames = new List<string>(assetBundleNames);
        }

        public bool IsDone()
        {
            return m_AssetBundleNames.All(m_ABM.IsSettled);
        }
    }
}
