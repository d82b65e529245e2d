/*
 * Chooses a quality level, 0 or 1, for the running device. It matches records against the device
 * model and GPU name that Unity reports, and a run-time forced value takes precedence over any
 * match. The out log explains which path produced the result.
 */
using System;

[Serializable]
public class GSQuality : GSStaticData<GSQuality>
{
	public string gpuName = string.Empty;

	public string modelName = string.Empty;

	public string quality = string.Empty;

	public static int GetDeviceQuality(out string log)
	{
		// Any non-negative forced value is returned unchanged, including values above 1.
		if (s_ForcedQuality >= 0)
		{
			log = "Quality level forced.";
			return s_ForcedQuality;
		}

		// The first matching record in enumeration order wins, and a match on either the model or
		// the GPU is enough. Empty fields never match.
		foreach (GSQuality quality in data.Values)
		{
			bool match = false;

			// Look for matching device model.
			if (!Core.Str.IsEmpty(quality.modelName) && Core.Str.Equals(quality.modelName, UnityEngine.SystemInfo.deviceModel)) { match = true; }

			// Look for matching GPU name.
			if (!Core.Str.IsEmpty(quality.gpuName) && Core.Str.Equals(quality.gpuName, UnityEngine.SystemInfo.graphicsDeviceName)) { match = true; }

			if (match)
			{
				log = "Quality level found (ID: \"" + quality.id + "\" GPU: \"" + quality.gpuName + "\" Model: \"" + quality.modelName + "\" + Quality: \"" + quality.quality + "\").";

				// Only the exact string "High" gives 1. Any other quality on a matched record
				// gives 0, the same as no match.
				if (Core.Str.Equals(quality.quality, HIGH_QUALITY))
				{
					return 1;
				}
				return 0;
			}
		}

		log = "Quality level set to default.";
		return 0;
	}

	// Hidden quality flag set at run-time.
	public static int s_ForcedQuality = -1;

	#region Private

	private static readonly string HIGH_QUALITY = "High";

	#endregion
}
