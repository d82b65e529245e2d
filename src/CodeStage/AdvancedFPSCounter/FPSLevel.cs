namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// FPS levels for the counter component.
	/// </summary>
	public enum FPSLevel : byte
	{
		/// <summary>
	    /// Normal FPS
		/// </summary>
		Normal,
		/// <summary>
		/// FPS drops below warning threshold
		/// </summary>
		Warning,
		/// <summary>
		/// FPS drops below critical threshold
		/// </summary>
		Critical
    }
}
