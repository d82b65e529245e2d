using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Because of the asset bundle & the canvas scaler issue, we must hack this to make sure the canvas scaler is properly scaled to the screen resolution.
/// </summary>
public class CanvasScalerHack
{
	/// <summary>
	/// Coroutine; each scaler's reference height is nudged by 1 for one frame then restored,
	/// forcing a rescale, so scalers are handled one frame apart.
	/// </summary>
	public static IEnumerator fixCanvasScalerIssue()
	{
		CanvasScaler[] scalers = UnityEngine.Object.FindObjectsOfType<CanvasScaler>();
		foreach ( CanvasScaler scaler in scalers )
		{
			var oldRes = scaler.referenceResolution;
			scaler.referenceResolution = new UnityEngine.Vector2(oldRes.x,oldRes.y+1f);
		    yield return null;
		    scaler.referenceResolution = oldRes;
		}
	}
}
