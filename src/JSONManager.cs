/*
 * Caches JSON text by key name. The text comes either from Resources under "json/" or from a
 * download at Settings.jsonAddress plus the file name and ".json". downloadsInProgress and
 * loadedJSONs together stop a key from being loaded twice. The wait coroutines poll these sets
 * once per frame. A failed download falls back to the local file, so an entry is still stored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class JSONManager : Singleton<JSONManager> {

	public struct JSONAsset
	{
		public string json;
		public bool downloaded;
		public int version;
	}

	Dictionary<string, JSONAsset> loadedJSONs = new Dictionary<string, JSONAsset>();
	HashSet<string> downloadsInProgress = new HashSet<string>();

	Dictionary<string, int> localVersions = new Dictionary<string, int>();
	Dictionary<string, int> remoteVersions = new Dictionary<string, int>();
	
	/// <summary>
	/// Deserializes straight from Resources without touching the cache.
	/// </summary>
	public static T loadLocalJSON<T>( string filename )
	{

		TextAsset JSONListAsset = null;

		JSONListAsset = Resources.Load<TextAsset>("json/" + filename);

		

		return Newtonsoft.Json.JsonConvert.DeserializeObject<T>( JSONListAsset.text );
	}
	
	public string getJSON(string filename)
	{
		if (!loadedJSONs.ContainsKey(filename))
		{
			Debug.LogWarning("JSON file " + filename + " was not loaded yet! loading local file");
			// Starts a local load with version -1 before the dictionary is indexed.
			loadJSONFile(filename, true, -1);
		}
		
		return loadedJSONs[filename].json;
	}

	public void getJSONAsync(string filename, Action<string> completeCallback)
	{
		if (loadedJSONs.ContainsKey(filename))
		{
			if (completeCallback != null)
			{
				completeCallback(loadedJSONs[filename].json);
			}
			return;
		}

		Debug.LogWarning("JSON file " + filename + " was not loaded yet! loading local file");
		StartCoroutine(getJSONAsyncCoroutine(filename, completeCallback));
	}

	// Async version of getJSON
	public IEnumerator getJSONAsyncCoroutine(string filename, Action<string> completeCallback)
	{
		// Load local version regardless
		yield return loadJSON(filename, true, -1, false, null, true);

		yield return waitForFile(filename);

		if (completeCallback != null)
		{
			completeCallback(loadedJSONs[filename].json);
		}
	}
	
	/// <summary>
	/// Loads the local copy when a local version is known and the remote version is either absent
	/// or equal. Otherwise it downloads, tagged with the remote version; for example, local 3 and
	/// remote 4 downloads version 4. The else branch reads remoteVersions[filename], so the remote
	/// dictionary must hold that name.
	/// </summary>
	public void startLoadJSONFile(string filename)
	{
		int localVersion = -1;
		if ( localVersions.ContainsKey( filename ) )
		{
			localVersion = localVersions[filename];
		}
		if (localVersions.ContainsKey(filename) && (!remoteVersions.ContainsKey(filename) || remoteVersions[filename] == localVersions[filename]))
		{
			loadJSONFile(filename, true, localVersion);
		}
		else
		{
			//fetch fresh copy
			loadJSONFile(filename, false, remoteVersions[filename]);
		}
	}
	
	void loadJSONFile(string filename, bool loadLocalFile, int version, bool forceRedownload = false, string keyname = null, bool async = false)
	{
		StartCoroutine(loadJSON(filename, loadLocalFile, version, forceRedownload, keyname, async));
	}	

	IEnumerator loadJSON(string filename, bool loadLocalFile, int version, bool forceRedownload = false, string keyname = null, bool async = false)
	{
		if (keyname == null)
		{
			keyname = filename;
		}
		
		// Skips when the key is already loaded or downloading, unless forceRedownload is set.
		if (!canLoadFile(keyname) && !forceRedownload)
		{
			yield break;
		}
		// From here on the flag is always true, so a cached entry under this key is removed before
		// a download.
		forceRedownload = true; // Force redownload

	    Debug.LogWarning("loading json: " + filename + " localfile: " + loadLocalFile + " version: " + version + " forceredownload: " + forceRedownload);

		if (loadLocalFile)
		{
			yield return this.loadLocalFile(filename, keyname, version, async);
			yield break;
		}
		
		if (forceRedownload && loadedJSONs.ContainsKey(keyname))
		{
			loadedJSONs.Remove(keyname);
		}
		
		string baseURL = Settings.jsonAddress;
		
		string fullURL = baseURL + filename + ".json";
		
		// Held in the set while the request runs, so canLoadFile and waitForAllDownloads can see
		// the download.
		downloadsInProgress.Add(keyname);

		ELog.startTimer("dl " + fullURL);
		WWW www = new WWW(fullURL);                                
		yield return www;
		ELog.endTimer("dl " + fullURL);
		
		downloadsInProgress.Remove(keyname);
		
		if (www.error != null)
		{
			Debug.LogError("download failed: " + fullURL + " " + www.error);
			yield return this.loadLocalFile(filename, keyname, version, async);
			yield break;
		}
		
		JSONAsset jsonAsset = new JSONAsset();
		jsonAsset.downloaded = true;
		jsonAsset.json = www.text;
		jsonAsset.version = version;
		
		www.Dispose();
		
		loadedJSONs[keyname] = jsonAsset;

	}

	bool canLoadFile(string keyname)
	{
		if (downloadsInProgress.Contains(keyname) || loadedJSONs.ContainsKey(keyname))
		{
			return false;
		}
		return true;
	}
	
	public string readLocalJSON(string filename)
	{
		TextAsset localJSONListAsset = Resources.Load<TextAsset>("json/" + filename);

		return localJSONListAsset.text;
	}

	IEnumerator loadLocalFile(string filename, string keyname, int version, bool async = false)
	{
		Debug.Log("JSONManager: loading local file: " + filename + ". version: " + version);

		TextAsset localJSONListAsset = null;

		if (async)
		{
			ResourceRequest loadRequest = Resources.LoadAsync<TextAsset>("json/" + filename);

			yield return loadRequest;
			localJSONListAsset = loadRequest.asset as TextAsset;
		}
		else
		{
			localJSONListAsset = Resources.Load<TextAsset>("json/" + filename);
		}
		
		JSONAsset jsonAsset = new JSONAsset();
		// Marked downloaded even though the text comes from the local file, so the flag does not
		// tell local and remote entries apart.
		jsonAsset.downloaded = true;
		jsonAsset.json = localJSONListAsset.text;
		jsonAsset.version = version;
		
		loadedJSONs[keyname] = jsonAsset;
	}

	public bool isFileLoaded(string keyname)
	{
		if (loadedJSONs.ContainsKey(keyname))
		{
			return true;
		}
		return false;
	}

	public IEnumerator waitForAllDownloads()
	{
		while (downloadsInProgress.Count > 0)
		{
			yield return null;
		}
	}

	public IEnumerator waitForFile(string keyname)
	{
		// Yields once per frame and ends only once an entry for the key is stored.
		while (!loadedJSONs.ContainsKey(keyname))
		{
			yield return null;
		}
	}
}
