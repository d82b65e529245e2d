using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

/// <summary>
/// Downloads queued asset bundles that are not cached yet, one at a time, only while nothing else
/// is loading; wifi-only entries wait for a local-area connection.
/// </summary>
public class BackgroundDownloadQueue : Singleton<BackgroundDownloadQueue> {
	private float updateFrequency = 1f;			// Will check for possible downloads this often in seconds

	private System.Collections.Generic.List<GSDownloadQueue> toDownload;	// Queue of downloads we haven't started yet
	public UnityWebRequest currentDownload;			// Current download
	public GSDownloadQueue currentDownloadEntry;	// Entry for the current download

	/// <summary>
	/// Real time is used so checks keep running when Time.timeScale is 0.
	/// </summary>
	float nextUpdate = 0;			// checks will only happen when Time.realtimeSinceStartup > nextUpdate

	bool isOnWifi = false;		// tracks whether we have Wifi or not

	bool initialized = false;	// set in Init() so that we know not to do anything until Init() has been called

	AsyncOperation sendOperation = null;

	public void Init() {
		// Get a sorted list of downloads
		System.Collections.Generic.List<GSDownloadQueue> sortedList = GSDownloadQueue.sortedDownloadQueue ();
		// Fill our pending download queue with any background downloads that aren't already cached
		toDownload = new System.Collections.Generic.List<GSDownloadQueue> ();
		foreach (GSDownloadQueue entry in sortedList) {
			// Entries whose manager is missing, or whose bundle is already cached, are dropped
			// here and never queued.
			AssetBundles.AssetBundleManager abm = AssetBundles.AssetBundleManager.getInstance (entry.directory);
			if (abm != null && !abm.IsAssetBundleCached(entry.assetbundle)) {
				toDownload.Add (entry);
			}
		}
		Debug.Log ("<color=purple>BackgroundDownloadQueue</color>: " + toDownload.Count + " downloads queued.");
		CheckWifi();
		initialized = true;
	}

	/// <summary>
	/// After this the queue no longer tracks or disposes the request; currentDownloadEntry stays
	/// set and the next check may start another download.
	/// </summary>
	public UnityWebRequest TakeOverWWW(out AsyncOperation sendOperation) {
		// Hands the current background download and its send operation over to the caller.
		UnityWebRequest download = currentDownload;
		sendOperation = this.sendOperation;
		currentDownload = null;
		return download;
	}


	void CheckWifi() {
		// Test for wifi
		bool onWifi = Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		// Logs only on change; isOnWifi starts false, so the first call on wifi logs as well.
		if (onWifi != isOnWifi) {
			// The reachability has changed
			isOnWifi = onWifi;
			if (isOnWifi) {
				Debug.Log ("<color=purple>BackgroundDownloadQueue</color>: Wifi detected.  Wifi-only background downloads enabled.");
			}
			else {
				Debug.Log ("<color=purple>BackgroundDownloadQueue</color>: Wifi lost.  Wifi-only background downloads disabled.");
			}
		}
	}

	void Start() {
	}

	private bool nothingElseHappening() {
		// Checks to see whether this is a good time to start a background download
		foreach (string pool in new System.Collections.Generic.List<string>(new string[] {"characters"})) {
			AssetBundles.AssetBundleManager abm = AssetBundles.AssetBundleManager.getInstance(pool);
			// Check for any downloads happening, either with WWW or UnityWebRequest
			if (abm.m_DownloadingBundles.Count > 0) {
				return false;
			}
			if (abm.m_InProgressOperations.Count > 0) {
				return false;
			}
			if (Singleton<LoadingManager>.Instance.IsLoading()) {
				return false;
			}
		}
		return true;
	}

	void CheckCurrentDownload() {
		// Checks the current download to see if it is finished, etc
		if (currentDownload != null) {
			if (currentDownload.isDone) {
				// The WWW is done
				if (currentDownload.error != null) {
					// There was an error
					Debug.LogError ("<color=purple>BackgroundDownloadQueue</color>: error while background downloanding " + currentDownloadEntry.directory + " - " + currentDownloadEntry.assetbundle + ":\n" + currentDownload.error);
				} else {
					// Everything went well
					Debug.Log ("<color=purple>BackgroundDownloadQueue</color>: successfully downloaded " + currentDownloadEntry.directory + " - " + currentDownloadEntry.assetbundle);
					// We don't actually need to save the AssetBundle, since this should just update the cached copy. It is fine to get disposed
					currentDownload.Dispose ();
				}
				currentDownload = null;
			} else if (currentDownloadEntry != null && currentDownloadEntry.wifiOnly) {
				// If we're doing a wifiOnly download, cancel it if we aren't on wifi
				CheckWifi ();
				if (!isOnWifi) {
					// We're not on wifi anymore!  Cancel this download!
					currentDownload.Dispose();
					currentDownload = null;
				}
			}
		}
	}

	IEnumerator DownloadNew() {
		// Starts new downloads
		if (currentDownload == null && nothingElseHappening ()) {
			if (toDownload.Count > 0) {
				CheckWifi ();
				// Download whatever the next entry is in the queue
				currentDownloadEntry = null;
				// Takes the first eligible entry in sorted order; wifi-only entries are skipped,
				// not removed, while off wifi.
				foreach (var entry in toDownload) {
					if (!entry.wifiOnly || isOnWifi) {
						currentDownloadEntry = entry;
						break;
					}
				}
				// allDone stays false here, so the check repeats every updateFrequency seconds
				// until wifi returns.
				if (currentDownloadEntry == null) {
					// Everything left is wifi only, and we don't have wifi, so stop here
					yield break;
				}
				// Get that entry out of the queue
				toDownload.Remove (currentDownloadEntry);
				// Check if we need to download it
				AssetBundles.AssetBundleManager abm2 = AssetBundles.AssetBundleManager.getInstance (currentDownloadEntry.directory);
				// The bundle may have been cached by other loading since Init; it is then dropped,
				// and the next entry waits for the next check.
				if (abm2.IsAssetBundleCached (currentDownloadEntry.assetbundle)) {
					yield break;
				}
				AsyncOperation so;
				currentDownload = AssetBundles.AssetBundleManager.getInstance (currentDownloadEntry.directory).WWWForAssetBundle (currentDownloadEntry.assetbundle, out so);
				if (currentDownload != null) {
					Debug.Log ("<color=purple>BackgroundDownloadQueue</color>: starting download: " + currentDownloadEntry.directory + " - " + currentDownloadEntry.assetbundle + " url: " + currentDownload.url);
					// WWWForAssetBundle may already have sent the request; it is only sent here
					// when no operation came back.
					if (so != null) {
						sendOperation = so;
					} else {
						sendOperation = currentDownload.Send ();
					}
				}
				yield break;
			} else {
				Debug.Log ("<color=purple>BackgroundDownloadQueue</color>: All downloads complete.");
				// Only reached with an empty queue and no current download; Update then does
				// nothing at all.
				allDone = true;
			}
		}
	}

	bool allDone = false;

	void Update () {
		if (allDone) {
			return;
		}
		if (!initialized) {
			return;
		}
		CheckCurrentDownload ();
		// Only check for new downloads once every updateFrequency seconds
		if (Time.realtimeSinceStartup > nextUpdate) {
			nextUpdate = Time.realtimeSinceStartup + updateFrequency;
			// DownloadNew never yields a frame, so it runs to completion inside StartCoroutine.
			StartCoroutine(DownloadNew ());
		}
	}
}
