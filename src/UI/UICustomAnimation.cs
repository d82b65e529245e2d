namespace UI
{
	using UnityEngine;

	/// <summary>
	/// An animation asset played by a UICustomAnimationHandler over m_Duration seconds; the kinds
	/// of animation add their curves.
	/// </summary>
	public abstract class UICustomAnimation : ScriptableObject
	{
		public float m_Duration = 1f;
		public bool m_Loop = false;
	}
}
