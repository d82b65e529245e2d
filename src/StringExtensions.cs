/// <summary>
/// String extension methods that files call without importing a namespace.
/// </summary>
public static class StringExtensions
{
	public static bool IsEmpty(this string s)
	{
		return Core.Str.IsEmpty(s);
	}
}
