namespace CodeStage.AdvancedFPSCounter
{
	/// <summary>
	/// Describes Advanced FPS Counter modes of operation.
	/// </summary>
	public enum OperationMode : byte
	{
		/// <summary>
		/// FPS counter is switched off.
		/// </summary>
		Disabled,
		/// <summary>
		/// FPS counter runs in background at a slower rate.
		/// </summary>
		Background,
		/// <summary>
		/// FPS counter runs at a normal rate.
		/// </summary>
		Normal
	}
}
