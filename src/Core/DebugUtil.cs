using UnityEngine;

namespace Core
{
	/// <summary>
	/// Helpers for log messages.
	/// </summary>
	public static class DebugUtil
	{
		/// <summary>
		/// The object's path from its scene root, e.g. "Canvas/Panel/Icon".
		/// </summary>
		public static string GetScenePath(GameObject gameObject)
		{
			if (gameObject == null)
			{
				return "null";
			}
			string path = gameObject.name;
			for (Transform t = gameObject.transform.parent; t != null; t = t.parent)
			{
				path = t.name + "/" + path;
			}
			return path;
		}
	}
}
