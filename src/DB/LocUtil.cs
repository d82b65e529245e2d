using UnityEngine.UI;

namespace DB
{
	/// <summary>
	/// The localization helpers under the name the DB tables use; they hand on to the global LocUtil.
	/// </summary>
	public static class LocUtil
	{
		public static string Localize(string term)
		{
			return global::LocUtil.Localize(term);
		}

		public static void AssignText(Text text, string value)
		{
			global::LocUtil.AssignText(text, value);
		}
	}
}
