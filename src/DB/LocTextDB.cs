using System.Collections.Generic;
using UnityEngine;

namespace DB
{
	/// <summary>
	/// Fixed texts by text id and language code (Settings.language, e.g. "EN"), read from the
	/// "LocTextDB" blob of the bindata bundle the first time one is asked for. A text the table does
	/// not hold is the localization term of the same id.
	/// </summary>
	public class LocTextDB
	{
		static Dictionary<string, Dictionary<string, string>> s_Texts = null;

		public static void Reset()
		{
			s_Texts = null;
		}

		public static void Init()
		{
			TextAsset textAsset = DBFileHelper.TestLoadFromAB("LocTextDB");
			var serializer = new ObjectSerializer<Dictionary<string, Dictionary<string, string>>>();
			s_Texts = serializer.GetSerializedObjectFromTextAsset(textAsset);
			// A missing blob leaves an empty table, so every text falls back to its term.
			if (s_Texts == null)
			{
				s_Texts = new Dictionary<string, Dictionary<string, string>>();
			}
		}

		public static string getLocText(string textID, string language)
		{
			if (s_Texts == null)
			{
				Init();
			}

			Dictionary<string, string> byLanguage;
			string text;
			if (textID != null && language != null && s_Texts.TryGetValue(textID, out byLanguage) && byLanguage.TryGetValue(language, out text))
			{
				return text;
			}
			return global::LocUtil.Localize(textID);
		}
	}
}
