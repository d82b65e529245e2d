/*
 * AssetBundleLoadOperation is an IEnumerator whose MoveNext returns !IsDone and whose Current is
 * null, so yielding it in a coroutine waits frame by frame until it finishes. Subclasses supply
 * Update, which the manager calls each frame (false means finished), along with IsDone, Progress
 * and Abort. The simulation variants are complete as soon as they are built, so callers and the
 * manager treat them as finished without any network work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssetBundles
{
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public object Current
		{
			get
			{
				return null;
			}
		}

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		abstract public bool Update();

		abstract public bool IsDone();

		abstract public float Progress();

		abstract public void Abort();
	}

	/// <summary>
	/// Passes a null request and a size of 0 to the base download operation. Its overrides report
	/// completion and full progress at once.
	/// </summary>
	public class AssetBundleDownloadFromWebSimulationOperation : AssetBundleDownloadFromWebOperation
	{
		public AssetBundleDownloadFromWebSimulationOperation(string assetBundleName, MonoBehaviour coroutineSpawner) : base(assetBundleName, null, 0, coroutineSpawner) {

		}

		override protected bool downloadIsDone {
			get {
				return true;
			}
		}

		override protected void FinishDownload() {
		}

		override public float Progress() {
			return 1.0f;
		}

		override public void Abort() {
			
		}

		override public string GetSourceURL() {
			return "simulationUrl";
		}

		override public bool IsDone() {
			return true;
		}
	}
	
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public abstract T GetAsset<T>() where T : UnityEngine.Object;
	}
	
	/// <summary>
	/// Wraps an object that is already available. GetAsset casts with as, so asking for a type the
	/// object isn't yields null.
	/// </summary>
	public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
	{
		UnityEngine.Object m_SimulatedObject;

        public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
        {
            m_SimulatedObject = simulatedObject;
        }

        public override T GetAsset<T>()
        {
            return m_SimulatedObject as T;
        }

        // Returns true if more Update calls are required.
        public override bool Update()
		{
            // Returning false makes the manager drop this operation on its first Update pass.
            return false;
        }
		
		public override bool IsDone()
		{
			return true;
		}

		public override float Progress()
		{
			return 0;
		}
		
		public override void Abort()
		{
			// do nothing		
		}
	}
}
