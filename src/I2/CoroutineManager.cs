/*
 * Runs coroutines for code without a MonoBehaviour of its own. pInstance lazily creates a hidden
 * "_Coroutiner" object holding the single instance, kept across scene loads only in play mode.
 */
using System.Collections;
using UnityEngine;
 
namespace I2
{
	public class CoroutineManager : MonoBehaviour
	{
		static private CoroutineManager mInstance;
	 
		static public CoroutineManager pInstance
		{
			get
			{
				if (mInstance == null)
				{
					GameObject go = new GameObject("_Coroutiner");
					go.hideFlags = HideFlags.HideAndDontSave;
					mInstance = go.AddComponent<CoroutineManager>();

					if (Application.isPlaying)
						DontDestroyOnLoad(go);
				}

				return mInstance;
			}
		}
	 
		static public Coroutine Start(IEnumerator coroutine)
		{
			return pInstance.StartCoroutine(coroutine);
		}
	}
}
