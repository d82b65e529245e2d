using UnityEngine;

namespace Core
{
    /// <summary>
    /// The handle of ABM.LoadAssetAsyncSlow, whose asset is read from its bundle over frames.
    /// </summary>
    public class BundleAssetHandleAsync<T> : BundleAssetHandle<T> where T : Object
    {
    }
}
