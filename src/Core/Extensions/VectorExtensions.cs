using UnityEngine;

namespace Core.Extensions
{
	/// <summary>
	/// Vector extension methods for the files that import Core.Extensions.
	/// </summary>
	public static class VectorExtensions
	{
		public static bool VectorEquals(this Vector3 a, Vector3 b)
		{
			return Util.VectorEquals(a, b);
		}
	}
}
