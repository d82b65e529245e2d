/*
 * Lets a scene object substitute an asset bundle loaded from the streaming assets folder. When
 * enabled, the bundle at testABPath is loaded on first access and kept in a static cache shared by
 * every instance.
 */
using UnityEngine;

[System.Serializable]
public class MapTestHack : MonoBehaviour
{
	public bool on = false;
	public string testABPath = string.Empty;
	
	static public bool ISHackActiveForThisBundle( string bundleName )
	{
		MapTestHack hack = GameObject.FindObjectOfType<MapTestHack>();
		if (hack == null)
		{
			return false;
		}
		
		if ( hack.on == false )
		{
			return false;
		}
		
		// bundleName only needs to appear somewhere within testABPath.
		if ( hack.testABPath.Contains(bundleName) && hack.testBundle != null )
		{
			return true;
		}
		return false;
	}
	
	static private AssetBundle cache = null;
	
	public AssetBundle testBundle
	{
		get 
		{
			if (on==false)
			{
				return null;
			}
			
			if (cache != null)
			{
				return cache;
			}
			WWW www = new WWW(@"file://"+Application.streamingAssetsPath+"/"+testABPath);
			cache = www.assetBundle;
			return www.assetBundle;
			
		}
	}
	
	static public AssetBundle GetBundle()
	{
		MapTestHack hack = GameObject.FindObjectOfType<MapTestHack>();
		if ( hack == null )
		{
			return null;
		}

		return hack.testBundle;
	}
}
