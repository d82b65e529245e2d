using System.Text;

namespace Core
{
	/// <summary>
	/// String helpers: emptiness tests, concatenation, and one shared builder that debug logs fill
	/// line by line (Add, AddLine) and then take out whole (Finish).
	/// </summary>
	public static class Str
	{
		public const string EMPTY = "";

		private static readonly StringBuilder s_Builder = new StringBuilder();

		public static bool IsEmpty(string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static bool StartsWith(string s, string prefix)
		{
			return s != null && prefix != null && s.StartsWith(prefix, System.StringComparison.Ordinal);
		}

		/// <summary>
		/// The parts joined, nulls as nothing.
		/// </summary>
		public static string Build(params object[] parts)
		{
			return string.Concat(parts);
		}

		public static void Add(string s)
		{
			s_Builder.Append(s);
		}

		public static void AddLine(params object[] parts)
		{
			foreach (object part in parts)
			{
				s_Builder.Append(part);
			}
			s_Builder.Append('\n');
		}

		/// <summary>
		/// What Add and AddLine gathered; the builder starts empty again.
		/// </summary>
		public static string Finish()
		{
			string s = s_Builder.ToString();
			s_Builder.Length = 0;
			return s;
		}
	}
}
