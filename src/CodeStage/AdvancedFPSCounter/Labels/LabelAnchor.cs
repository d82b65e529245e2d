namespace CodeStage.AdvancedFPSCounter.Labels
{
	/// <summary>
	/// Describes all available anchor points for the counter label.
	/// </summary>
	public enum LabelAnchor : byte
	{
		/// <summary>
		/// Panel and the text inside it are anchored to the upper left corner of the screen
		/// </summary>
		UpperLeft,
		/// <summary>
		/// Panel and the text inside it are anchored to the upper right corner of the screen
		/// </summary>
		UpperRight,
		/// <summary>
		/// Panel and the text inside it are anchored to the lower left corner of the screen
		/// </summary>
		LowerLeft,
		/// <summary>
		/// Panel and the text inside it are anchored to the lower right corner of the screen
		/// </summary>
		LowerRight,
		/// <summary>
		/// Panel and the text inside it are anchored to the center of the upper part of the screen
		/// </summary>
		UpperCenter,
		/// <summary>
		/// Panel and the text inside it are anchored to the center of the lower part of the screen
		/// </summary>
		LowerCenter
	}
}
