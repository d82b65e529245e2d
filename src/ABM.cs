/*
 * Routes asset and bundle requests to the named AssetBundleManager instances. Typed getters go
 * through GetAssetAsync. It wraps the error callback so failures still reach the completion
 * callback. It then asks AssetBundleManager.GetAsset for a load operation and polls it in a
 * coroutine, reporting progress and handing over the loaded object. The batch download coroutine
 * requests many bundles and tracks their operations and byte sizes, reporting weighted progress
 * each frame and calling back once per bundle. The unload helpers pass each request on to every
 * registered manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using AssetBundles;

namespace Core;

public partial class ABM : Singleton<ABM>
{
	public ABM ()
	{}

	/// <summary>
	/// Bypasses the per-instance queue and its download cap: the named directory's manager starts
	/// the download at once.
	/// </summary>
	public AssetBundles.AssetBundleDownloadFromWebOperation SkipQueueAndDownloadAssetBundleImmediately(string directory, string assetBundleName)
	{
		return AssetBundleManager.getInstance(directory).SkipQueueAndDownloadImmediately(assetBundleName);
	}

	/// <summary>
	/// Each typed getter is GetAssetAsync with a fixed T, so the same null-on-error and per-frame
	/// progress rules apply.
	/// </summary>
	public AssetBundleLoadAssetOperation GetPrefabAsync(string prefabName, System.Action<GameObject> completeCallback, System.Action<float> progressCallback = null, System.Action<string> errorCallback = null)
	{
		return GetAssetAsync<GameObject>(prefabName, completeCallback, progressCallback, errorCallback);
	}

	public AssetBundleLoadAssetOperation GetTextureAsync(string textureName, System.Action<Texture> completeCallback)
	{
		return GetAssetAsync<Texture>(textureName, completeCallback);
	}

	/// <summary>
	/// Unlike its siblings this discards the operation, so the caller learns the result only
	/// through completeCallback.
	/// </summary>
	public void GetSpriteAsync(string spriteName, System.Action<Sprite> completeCallback)
	{
		GetAssetAsync<Sprite>(spriteName, completeCallback);
	}

	public AssetBundleLoadAssetOperation GetMaterialAsync(string materialName, System.Action<Material> completeCallback)
	{
		return GetAssetAsync<Material>(materialName, completeCallback);
	}

	public AssetBundleLoadAssetOperation GetAssetAsync<T>(string assetName, System.Action<T> completeCallback, System.Action<float> progressCallback = null, System.Action<string> errorCallback = null) where T : UnityEngine.Object
	{
		// The caller's handler is copied before errorCallback is reassigned. If the lambda closed
		// over errorCallback itself, it would end up calling itself.
		System.Action<string> userErrorCallback = errorCallback;
		// On any error the caller's handler runs, or a log line when there is none. After that
		// completeCallback receives null, so callers that only wait for completion are still
		// released.
		errorCallback = (string error) => {
			if (userErrorCallback != null) {
				userErrorCallback (error);
			} else {
				Debug.LogError ("Error during GetAssetAsync for " + assetName + ": " + error);
			}
			if (completeCallback != null) {
				completeCallback(null);
			}
		};
		// GetAsset returns null when no manager knows the asset. It has then already invoked the
		// wrapped error callback, so completeCallback has already received null and no coroutine
		// is started.
		AssetBundleLoadAssetOperation request = AssetBundleManager.GetAsset <T>(assetName, errorCallback);
		if (request == null) {
			return null;
		}
		Debug.Log ("GetAssetAsync() assetName = " + assetName);
		// The same operation is returned, so the caller may poll it too; the result itself is
		// delivered by the coroutine.
		StartCoroutine(GetAssetAsyncCoroutine(request, completeCallback, progressCallback, assetName));
		return request;
	}

	/// <summary>
	/// Polls the operation once per frame until IsDone, calling progressCallback with its
	/// Progress() on each pending frame, then passes the loaded asset to completeCallback.
	/// </summary>
	IEnumerator GetAssetAsyncCoroutine<T>(AssetBundleLoadAssetOperation request, System.Action<T> completeCallback, System.Action<float> progressCallback = null, string assetName = "") where T : UnityEngine.Object
	{
		Debug.Log("GetAssetAsyncCoroutine T = " + typeof (T) + " assetName = " + assetName);
		if (request == null) {
			Debug.Log("request == null");
			if (completeCallback != null) {
				completeCallback(null);
			} else {
				Debug.Log ("completeCallback is null");
			}
			yield break;
		}
		Debug.Log ("StartCoroutine(request)");
		// The operation is an IEnumerator whose MoveNext returns !IsDone, so running it as a
		// coroutine just keeps it stepped until finished. Its state advances through the Update
		// calls of the manager that holds it.
		StartCoroutine(request);
		
		while (!request.IsDone()) {
			if (progressCallback != null) {
				progressCallback(request.Progress());
			}
			yield return null;
		}
		Debug.Log("request IsDone assetName = " + assetName);
		// A null asset is still passed to completeCallback, so callers must handle null results as
		// well as errors.
		T asset = request.GetAsset<T>();
		if (asset == null) {
			Debug.Log ("T asset = request.GetAsset<T>() => asset is null");
		}
		if (completeCallback != null) {
			completeCallback(asset);
		} else {
			Debug.Log("completeCallback is null");
		}
	}

	/// <summary>
	/// True when any registered manager has at least one bundle in m_DownloadingBundles. Bundles
	/// that are only queued don't count, and with no managers created the result is false.
	/// </summary>
	public bool areDownloadsInProgress() {
		if (AssetBundles.AssetBundleManager.instances == null) {
			return false;
		}
		foreach (AssetBundles.AssetBundleManager abm in AssetBundles.AssetBundleManager.instances.Values) {
			if (abm.m_DownloadingBundles != null && abm.m_DownloadingBundles.Count > 0) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Synchronous: it only succeeds when the bundle and all its recorded dependencies are already
	/// loaded, and it never starts a download. The name is lowercased so it matches the lowercase
	/// prefab-map lookups and the LoadAsset call below.
	/// </summary>
	public T loadAsset<T> (string assetName) where T :Object {
		assetName = assetName.ToLower ();
		string assetBundleName = AssetBundles.AssetBundleManager.GetAssetBundleNameForAssetName (assetName);
		if (assetBundleName == null) {
			return null;
		}
		string error;
		AssetBundles.LoadedAssetBundle assetBundle = AssetBundles.AssetBundleManager.GetLoadedAssetBundle (assetBundleName, out error, false);
		if (assetBundle == null) {
			if (error != null) {
				Debug.LogError (error);
			}
			return null;
		}
		var prefab = assetBundle.m_AssetBundle;
		if (prefab == null) {
			return null;
		}
		return prefab.LoadAsset<T> (assetName);
	}
	
	/// <summary>
	/// Queued bundles are added only for managers that currently have an active download. Example:
	/// manager A has 2 downloading and 3 queued, which adds 5; manager B has 0 downloading and 4
	/// queued, which adds 0.
	/// </summary>
	public int getNumDownloadsInProgress() {
		if (AssetBundles.AssetBundleManager.instances == null) {
			return 0;
		}
		int inProgress = 0;
		foreach (AssetBundles.AssetBundleManager abm in AssetBundles.AssetBundleManager.instances.Values) {
			if (abm.m_DownloadingBundles != null && abm.m_DownloadingBundles.Count > 0) {
				inProgress += abm.m_DownloadingBundles.Count;
				inProgress += abm.m_QueuedAssetBundles.Count;
			}
		}
		return inProgress;
	}

	/// <summary>
	/// Every manager is asked to unload the name. Managers that don't hold it return early, because
	/// their loaded-bundle lookup yields null.
	/// </summary>
	public void unloadAssetBundle(string name, bool unloadAssets = false, bool forced = false, bool unloadDependencies = true) {
		foreach (AssetBundles.AssetBundleManager abm in AssetBundles.AssetBundleManager.instances.Values) {
			abm.UnloadAssetBundle(name, unloadAssets, forced, unloadDependencies);
		}
	}

	/// <summary>
	/// Resolves the prefab to its bundle name and then unloads that bundle on every manager. A null
	/// prefab is ignored and an unknown one is logged.
	/// </summary>
	public void unloadPrefabsAssetBundle(string prefabName, bool unloadAssets = false, bool forced = false, bool unloadDependencies = true) {
		if (prefabName == null) {
			return;
		}
		var assetBundleName = AssetBundles.AssetBundleManager.GetAssetBundleNameForAssetName (prefabName);
		if (assetBundleName == null) {
			Debug.LogError("Trying to unload the assetBundle for the prefab " + prefabName + ", but no assetBundle exists for that.");
			return;
		}

		foreach (AssetBundles.AssetBundleManager abm in AssetBundles.AssetBundleManager.instances.Values) {
			abm.UnloadAssetBundle(assetBundleName, unloadAssets, forced, unloadDependencies);
		}
	}

	/// <summary>
	/// Uses the default flags: not forced, loaded assets kept, and reference counts decremented for
	/// each bundle and its dependencies.
	/// </summary>
	public void unloadPrefabsAssetBundle(List<string> prefabNames) {
		foreach (string prefabName in prefabNames) {
			unloadPrefabsAssetBundle(prefabName);
		}
	}

	public void unloadAllAssetBundles() {
		AssetBundles.AssetBundleManager.UnloadAllAssetBundles();
	}

	/// <summary>
	/// Each exception string has the form "instance;bundle", which
	/// AssetBundleManager.UnloadAllAssetBundlesExcept parses.
	/// </summary>
	public void unloadAllAssetBundlesExcept(List<string> exceptions, bool unloadAssets = false) {
		AssetBundles.AssetBundleManager.UnloadAllAssetBundlesExcept(exceptions, unloadAssets);
    }

	/// <summary>
	/// The HashSet drops duplicates, so a dependency shared by several prefabs appears once.
	/// Unknown or null prefab names are skipped. The list order follows the set's enumeration, not
	/// the input order.
	/// </summary>
	public List<string> GetAssetBundleNamesForPrefabNames(List<string> prefabNames, bool includeDependencies = true) {
		var output = new HashSet<string>();

        foreach (string prefabName in prefabNames) {
			if (prefabName == null) continue;
			string assetBundleName = AssetBundleManager.GetAssetBundleNameForAssetName(prefabName);
			if (assetBundleName == null) {
				continue;
			}
			var abm = AssetBundleManager.GetABMForAssetBundle(assetBundleName);
			if (includeDependencies) {
				List<string> dependencies = abm.AssetBundleDependencies(assetBundleName);
				if (dependencies != null) {
					foreach (string curdependency in dependencies) {
						output.Add(curdependency);
					}
				}
			}
			output.Add (assetBundleName);
		}
		return output.ToList ();
	}

	/// <summary>
	/// Fire-and-forget wrapper; the coroutine runs on this component, and completion is reported
	/// only through the callbacks.
	/// </summary>
	public void batchDownloadAssetBundles(List<string> assetBundleNames, System.Action<float>  onProgress = null, System.Action<string, AssetBundle> onCompleteEach = null, System.Action onCompleteTotal = null, System.Action<long, long> onBytesUpdate = null) {
		StartCoroutine(batchDownloadAssetBundlesCoroutine(assetBundleNames, 
			onProgress, onCompleteEach, onCompleteTotal, onBytesUpdate));
	}

	/// Download each assetbundle then destroy the assetbundle, except that we don't destroy the assetbundle because destroying it doesn't actually fully destroy it.
	public IEnumerator batchDownloadAssetBundlesCoroutine(List<string> assetBundleNames, System.Action<float>  onProgress = null, System.Action<string, AssetBundle> onCompleteEach = null, System.Action onCompleteTotal = null, System.Action<long, long> onBytesUpdate = null) {
		// remaining holds the names not yet reported through onCompleteEach. ops holds in-flight
		// operations keyed by bundle name. bytes holds each bundle's size from the sizes map, or 0
		// when unknown.
		List<string> remaining = new List<string>(assetBundleNames);
		Dictionary<string, AssetBundleLoadOperation> ops = new Dictionary<string, AssetBundleLoadOperation>();
		Dictionary<string, long> bytes = new Dictionary<string, long>(assetBundleNames.Count);

		long bytesCompleted = 0;
		long totalBytes = 0;

		foreach (string assetBundleName in assetBundleNames) {
			var abm = AssetBundleManager.GetABMForAssetBundle(assetBundleName);
			// Bundles that no manager owns are reported at once with a null bundle and left out of
			// the byte totals.
			if (abm == null) {
				remaining.Remove(assetBundleName);
				if (onCompleteEach != null) {
					onCompleteEach(assetBundleName, null);
				}
				continue;
			}
			bytes[assetBundleName] = abm.GetInstanceAssetBundleSize(assetBundleName);
			totalBytes += bytes[assetBundleName];
			// The callback may run right away or later, when a queued bundle starts. A non-null op
			// is stored for polling below. A null op means no download was started: the bundle was
			// already loaded, there was no manifest, or the download could not begin. In that case
			// the bundle is finished immediately with whatever is loaded.
			AssetBundleManager.GetAssetBundle (assetBundleName, (AssetBundleLoadOperation op) => {
				var newAssetbundleName = assetBundleName;
				// When a download operation is passed, its own bundle name is used as the key for
				// ops.
				var opAsAssetBundleDownloadFromWebOperation = op as AssetBundleDownloadFromWebOperation;
				if (opAsAssetBundleDownloadFromWebOperation != null) {
					newAssetbundleName = opAsAssetBundleDownloadFromWebOperation.assetBundleName;
				}
				if(op != null) {
					ops [newAssetbundleName] = op;
				} else {
					bytesCompleted += bytes [newAssetbundleName];
					string error;
					var loadedAssetBundle = 
						AssetBundleManager.GetLoadedAssetBundle (
							newAssetbundleName, out error, false);
					AssetBundle assetBundle = null;
					if (loadedAssetBundle != null) {
						assetBundle = loadedAssetBundle.m_AssetBundle;
					}
					if (onCompleteEach != null) {
						onCompleteEach (newAssetbundleName, assetBundle);
					}
					remaining.Remove (newAssetbundleName);
				}
			});
		}
		// The loop ends when every name has been reported, or when no manager has an active
		// download left. The second condition also stops it if a queued callback never fires.
		while(remaining.Count > 0 && areDownloadsInProgress()) {
			long progressBytes = 0;
			foreach(string assetBundleName in assetBundleNames) {
				if (!remaining.Any(x => x == assetBundleName)) continue; // don't process if it's not in the remaining list

				long totalSize = bytes[assetBundleName];

				// Bundles whose start callback hasn't fired yet, because they are still queued,
				// have no op and add no progress this frame.
				if(ops.ContainsKey(assetBundleName)) {
					AssetBundleLoadOperation op = ops[assetBundleName];

					if (op.IsDone()) {
						// A finished op counts its full size whether or not it succeeded. On
						// failure onCompleteEach simply receives a null bundle.
						bytesCompleted += totalSize;
						ops.Remove(assetBundleName);
						remaining.Remove(assetBundleName);
						var downloadOp = op as AssetBundleDownloadFromWebOperation;
						AssetBundle assemblyAssetBundle = null;
						if(downloadOp != null) {
							if (downloadOp.assetBundle != null) {
								assemblyAssetBundle = downloadOp.assetBundle.m_AssetBundle;
							} else {
								Debug.LogError("download of " + downloadOp.assetBundleName + " was null");
							}
						
						}
						if(onCompleteEach != null) {
							onCompleteEach(assetBundleName, assemblyAssetBundle);
						}
					} else {
						// Partial bytes are size times fraction, rounded to the nearest byte.
						// Example: a 2,000,000-byte bundle at Progress 0.25 adds 500,000.
						progressBytes += (long)((totalSize * op.Progress()) + 0.5f);
					}
				} 
			}

			// Example: totalBytes 10,000,000, bytesCompleted 4,000,000 and progressBytes 500,000
			// give 0.45.
			float progress = (float)(bytesCompleted + progressBytes) / (float)totalBytes;
			if (onProgress != null) {
				onProgress(progress);
			}
			if (onBytesUpdate != null) {
				onBytesUpdate(bytesCompleted + progressBytes, totalBytes);
			}
			yield return null;
		}
		// Names still unreported when downloads stopped are reported with whatever is currently
		// loaded, possibly null, so each name still gets an onCompleteEach call.
		foreach (string remainingString in remaining) {
			Debug.LogWarning("Assetbundle was trying to be loaded but fell through the cracks: " + remainingString);
			string error;
			var loadedAssetBundle = 
				AssetBundleManager.GetLoadedAssetBundle (
					remainingString, out error, false);
			AssetBundle assetBundle = null;
			if (loadedAssetBundle != null) {
				assetBundle = loadedAssetBundle.m_AssetBundle;
			}
			if (onCompleteEach != null) {
				onCompleteEach (remainingString, assetBundle);
			}
		}
		remaining.Clear();
		// onCompleteTotal runs after all per-bundle callbacks, including the fall-through ones
		// above.
		if (onCompleteTotal != null) {
			onCompleteTotal();
		}
	}
}
