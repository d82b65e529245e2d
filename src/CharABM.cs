/*
 * Wraps Core.ABMs for the DMBundleUtil.ABM_CHAR manager; Create registers it only if absent but
 * reinitializes it on every call, using baseURL plus name plus "/".
 */
using UnityEngine;
using Core;
using AssetBundles;

public static class CharABM {

	public static bool Exists()
	{
		return Core.ABMs.Exists(DMBundleUtil.ABM_CHAR);
	}

	public static ABM Get()
	{
        return Core.ABMs.Get(DMBundleUtil.ABM_CHAR);
	}

    public static ABM Create(string baseURL)
    {
		if (!Exists())
		{
			Core.ABMs.Create(DMBundleUtil.ABM_CHAR);
		}

		ABM manager = Get();
        manager.Initialize(Str.Build(baseURL, DMBundleUtil.ABM_CHAR, "/"), Str.Build("sizes_", DMBundleUtil.ABM_CHAR), "sizes", false);

        return manager;
    }
}
