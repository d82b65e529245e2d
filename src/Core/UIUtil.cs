namespace Core
{
	/// <summary>
	/// Text for download sizes.
	/// </summary>
	public static class UIUtil
	{
		private const float BYTES_PER_KB = 1024f;
		private const float BYTES_PER_MB = 1024f * 1024f;
		private const float BYTES_PER_GB = 1024f * 1024f * 1024f;

		/// <summary>
		/// Megabytes with one decimal, without the unit: 1572864 gives "1.5".
		/// </summary>
		public static string BytesToMB(long bytes)
		{
			return (bytes / BYTES_PER_MB).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The size in the largest unit under which it is at least 1: "512 B", "1.5 KB", "2.0 MB".
		/// </summary>
		public static string BytesToString(long bytes)
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
			if (bytes >= BYTES_PER_GB)
			{
				return (bytes / BYTES_PER_GB).ToString("0.0", culture) + " GB";
			}
			if (bytes >= BYTES_PER_MB)
			{
				return (bytes / BYTES_PER_MB).ToString("0.0", culture) + " MB";
			}
			if (bytes >= BYTES_PER_KB)
			{
				return (bytes / BYTES_PER_KB).ToString("0.0", culture) + " KB";
			}
			return bytes + " B";
		}
	}
}
