/*
 * Wraps Core.ABMs for the DMBundleUtil.ABM_MENUS manager; Create registers it if absent and
 * reinitializes it each call, passing true as the last Initialize argument, unlike EnvABM and
 * CharABM.
 */
using UnityEngine;
using Core;
using AssetBundles;

public static class MenusABM
{
    public static bool Exists()
    {
        return Core.ABMs.Exists(DMBundleUtil.ABM_MENUS);
    }

    public static ABM Get()
    {
        return Core.ABMs.Get(DMBundleUtil.ABM_MENUS);
    }

    public static ABM Create(string baseURL)
    {
        if (!Exists())
        {
            Core.ABMs.Create(DMBundleUtil.ABM_MENUS);
        }

        ABM manager = Get();
        manager.Initialize(Str.Build(baseURL, DMBundleUtil.ABM_MENUS, "/"), Str.Build("sizes_", DMBundleUtil.ABM_MENUS), "sizes", true);

        return manager;
    }
}
