/*
 * Wraps Core.ABMs for the DMBundleUtil.ABM_ENV manager; Create registers it only if absent, then
 * reinitializes it each call with baseURL plus name plus "/" as its URL.
 */
using UnityEngine;
using Core;
using AssetBundles;

public static class EnvABM
{
    public static bool Exists()
    {
        return Core.ABMs.Exists(DMBundleUtil.ABM_ENV);
    }

    public static ABM Get()
    {
        return Core.ABMs.Get(DMBundleUtil.ABM_ENV);
    }

    public static ABM Create(string baseURL)
    {
        if (!Exists())
        {
            Core.ABMs.Create(DMBundleUtil.ABM_ENV);
        }

        ABM manager = Get();
        manager.Initialize(Str.Build(baseURL, DMBundleUtil.ABM_ENV, "/"), Str.Build("sizes_", DMBundleUtil.ABM_ENV), "sizes", false);

        return manager;
    }
}
