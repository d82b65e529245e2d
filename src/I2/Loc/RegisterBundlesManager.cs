/*
 * Keeps itself in ResourceManager's bundle manager list while enabled, with the Contains check
 * avoiding duplicate entries; LoadFromBundle always returns null.
 */
using UnityEngine;

namespace I2.Loc
{
	public class RegisterBundlesManager : MonoBehaviour, IResourceManager_Bundles 
	{
		public void OnEnable()
		{
			if (!ResourceManager.pInstance.mBundleManagers.Contains(this))
				ResourceManager.pInstance.mBundleManagers.Add( this );
		}

		public void OnDisable()
		{
			ResourceManager.pInstance.mBundleManagers.Remove( this );
		}
		
		#region IResourceManager_Bundles
		
		public T LoadFromBundle<T>( string path) where T:Object	{ return null;	}
		
		#endregion
	}
}
