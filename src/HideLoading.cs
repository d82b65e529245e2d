using UnityEngine;

/// <summary>
/// While any enabled HideLoading component exists (e.g. on a screen that must stay visible), the
/// loading overlays are not shown; LoadingManager asks LoadingHidden.
/// </summary>
public class HideLoading : MonoBehaviour
{
	private static int s_EnabledCount;

	public static bool LoadingHidden()
	{
		return s_EnabledCount > 0;
	}

	private void OnEnable()
	{
		s_EnabledCount++;
	}

	private void OnDisable()
	{
		s_EnabledCount--;
	}
}
