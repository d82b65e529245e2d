/*
 * Returns the camera a canvas renders through, or null for overlay or null canvases.
 */
using UnityEngine;
using UnityEngine.UI;

public static class CanvasExtensions
{
	public static Camera GetWorldCamera(this Canvas self)
	{
		if (self == null)
		{
			return null;
		}
		else
		{
			return self.renderMode == RenderMode.ScreenSpaceOverlay ? null : self.worldCamera;
		}
	}
}
