using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Small shared helpers: float comparison tolerances, frame/second conversion, canvas and screen
	/// geometry for UI, transform searches, and coroutines that run a step or a fade for a while
	/// (in unscaled time, so a paused game still runs them). The ones called on a value
	/// (1.5f.Approximately(x), rectTransform.GetCanvasScale(), color.NewColor(a)) are extension
	/// methods for the files that import Core.
	/// </summary>
	public static class Util
	{
		public const float EPSILON = 0.00001f;
		public const float LOW_PRECISION_EPSILON = 0.001f;
		public const float SUPER_LOW_PRECISION_EPSILON = 0.01f;
		public const float LOWEST_PRECISION_EPSILON = 0.1f;

		/// <summary>
		/// Seconds per frame at 30 frames per second, the rate the game's animations are authored at.
		/// </summary>
		public const float SPF30 = 1f / 30f;

		public const float ASPECT_16_9 = 16f / 9f;

		#region Numbers and vectors

		public static bool Approximately(this float a, float b)
		{
			return Mathf.Abs(a - b) < EPSILON;
		}

		public static bool ApproximatelyLowPrecision(float a, float b)
		{
			return Mathf.Abs(a - b) < LOW_PRECISION_EPSILON;
		}

		public static bool VectorEquals(Vector3 a, Vector3 b)
		{
			return Approximately(a.x, b.x) && Approximately(a.y, b.y) && Approximately(a.z, b.z);
		}

		/// <summary>
		/// The remainder of a divided by b, with the sign of b: Mod(-370, -360) is -10, Mod(370, 360) is 10.
		/// </summary>
		public static float Mod(this float a, float b)
		{
			return a - b * Mathf.Floor(a / b);
		}

		public static float SqrDistance(Vector3 a, Vector3 b)
		{
			return (a - b).sqrMagnitude;
		}

		public static float FramesToSeconds(int frames)
		{
			return frames * SPF30;
		}

		public static int SecondsToFrames(float seconds)
		{
			return Mathf.RoundToInt(seconds / SPF30);
		}

		/// <summary>
		/// The ground-plane part of a world position or direction: (x, z).
		/// </summary>
		public static Vector2 Vector3To2(Vector3 v)
		{
			return new Vector2(v.x, v.z);
		}

		public static Vector3 Vector2Mul(Vector2 a, Vector2 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, 0f);
		}

		/// <summary>
		/// A point on a lob from a to b: the straight line at t, raised by a parabola that peaks at
		/// arcHeight halfway and is 0 at both ends.
		/// </summary>
		public static Vector3 LerpArc2(Vector3 a, Vector3 b, float arcHeight, float t)
		{
			return Vector3.Lerp(a, b, t) + Vector3.up * (4f * arcHeight * t * (1f - t));
		}

		public static Color NewColor(this Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		/// <summary>
		/// Channel by channel a / b; a channel of b that is 0 gives 1.
		/// </summary>
		public static Color DivideColors(this Color a, Color b)
		{
			return new Color(Divide(a.r, b.r), Divide(a.g, b.g), Divide(a.b, b.b), Divide(a.a, b.a));
		}

		private static float Divide(float a, float b)
		{
			return Mathf.Abs(b) < EPSILON ? 1f : a / b;
		}

		#endregion

		#region Transforms and GameObjects

		/// <summary>
		/// Runs action on the transform and then on each of its descendants, depth first.
		/// </summary>
		public static void ApplyRecursively(this Transform transform, Action<Transform> action)
		{
			action(transform);
			for (int i = 0; i < transform.childCount; i++)
			{
				ApplyRecursively(transform.GetChild(i), action);
			}
		}

		/// <summary>
		/// The first descendant, depth first, whose name equals name.
		/// </summary>
		public static Transform FindInTransformChildren(Transform parent, string name)
		{
			return FindDescendant(parent, name, StringComparison.Ordinal);
		}

		public static Transform FindChildIgnoreCase(Transform parent, string name)
		{
			return FindDescendant(parent, name, StringComparison.OrdinalIgnoreCase);
		}

		private static Transform FindDescendant(Transform parent, string name, StringComparison comparison)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (string.Equals(child.name, name, comparison))
				{
					return child;
				}
				Transform found = FindDescendant(child, name, comparison);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// True when parent is an ancestor of child.
		/// </summary>
		public static bool IsTransformMyChild(Transform parent, Transform child)
		{
			for (Transform t = child.parent; t != null; t = t.parent)
			{
				if (t == parent)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The T on the transform or on its highest ancestor that has one; null if none has.
		/// </summary>
		public static T GetComponentInHighestParent<T>(Transform transform) where T : Component
		{
			T highest = null;
			for (Transform t = transform; t != null; t = t.parent)
			{
				T component = t.GetComponent<T>();
				if (component != null)
				{
					highest = component;
				}
			}
			return highest;
		}

		public static void SetLayer(GameObject gameObject, int layer, bool includeChildren = false)
		{
			gameObject.layer = layer;
			if (includeChildren)
			{
				gameObject.transform.ApplyRecursively(t => t.gameObject.layer = layer);
			}
		}

		/// <summary>
		/// The materials of the object's renderer, or of every renderer below it too.
		/// </summary>
		public static Material[] GetMaterials(GameObject gameObject, bool includeChildren, bool includeInactive)
		{
			List<Material> materials = new List<Material>();
			Renderer[] renderers = includeChildren
				? gameObject.GetComponentsInChildren<Renderer>(includeInactive)
				: new Renderer[] { gameObject.GetComponent<Renderer>() };
			foreach (Renderer renderer in renderers)
			{
				if (renderer != null)
				{
					materials.AddRange(renderer.materials);
				}
			}
			return materials.ToArray();
		}

		#endregion

		#region Canvas geometry

		/// <summary>
		/// Screen pixels per canvas unit of the root canvas above the transform (1 without a canvas).
		/// </summary>
		public static float GetCanvasScale(this RectTransform rectTransform)
		{
			Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
			if (canvas == null || canvas.rootCanvas.scaleFactor <= 0f)
			{
				return 1f;
			}
			return canvas.rootCanvas.scaleFactor;
		}

		/// <summary>
		/// The size of the root canvas above the transform, in canvas units.
		/// </summary>
		public static Vector2 GetCanvasResolution(RectTransform rectTransform)
		{
			Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
			if (canvas == null)
			{
				return new Vector2(Screen.width, Screen.height);
			}
			return canvas.rootCanvas.pixelRect.size / GetCanvasScale(rectTransform);
		}

		/// <summary>
		/// The rectangle the transform covers on the screen, in pixels. canvas is the canvas it is
		/// drawn on; null means the root canvas above it.
		/// </summary>
		public static Rect ScreenRectForRectTransform(this RectTransform rectTransform, Canvas canvas = null)
		{
			Camera camera = CanvasCamera(canvas != null ? canvas : rectTransform.GetComponentInParent<Canvas>());
			Vector3[] corners = new Vector3[4];
			rectTransform.GetWorldCorners(corners);
			Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
			Vector2 max = min;
			for (int i = 1; i < 4; i++)
			{
				Vector2 p = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
				min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
				max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
			}
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}

		/// <summary>
		/// Where a world position seen by the main camera lies on the canvas, as a world position
		/// for a transform under the canvas. On an overlay canvas, depth is the z of the result.
		/// </summary>
		public static Vector3 ProjectOntoCanvas(Vector3 worldPosition, Canvas canvas, float depth = 0f)
		{
			Vector3 screenPoint = Camera.main != null ? Camera.main.WorldToScreenPoint(worldPosition) : worldPosition;
			Camera canvasCamera = CanvasCamera(canvas);
			if (canvasCamera == null)
			{
				return new Vector3(screenPoint.x, screenPoint.y, depth);
			}
			Vector3 onCanvas;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.transform as RectTransform, screenPoint, canvasCamera, out onCanvas);
			return onCanvas;
		}

		/// <summary>
		/// Scales a world-space canvas in front of the camera so that it fills the camera's view at
		/// its distance. With resizeToMatchAspect the canvas first takes the camera's aspect ratio,
		/// keeping its width (resizeHeight) or its height.
		/// </summary>
		public static void ScaleWorldCanvasToViewport(Canvas canvas, Camera camera, bool resizeToMatchAspect, bool resizeHeight = false)
		{
			if (canvas == null || camera == null)
			{
				return;
			}
			RectTransform rectTransform = canvas.transform as RectTransform;
			if (resizeToMatchAspect)
			{
				Vector2 size = rectTransform.sizeDelta;
				rectTransform.sizeDelta = resizeHeight
					? new Vector2(size.x, size.x / camera.aspect)
					: new Vector2(size.y * camera.aspect, size.y);
			}
			float distance = Vector3.Dot(rectTransform.position - camera.transform.position, camera.transform.forward);
			float viewHeight = 2f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.PI / 180f);
			float height = rectTransform.sizeDelta.y;
			if (height > 0f)
			{
				rectTransform.localScale = Vector3.one * (viewHeight / height);
			}
		}

		private static Camera CanvasCamera(Canvas canvas)
		{
			if (canvas == null || canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				return null;
			}
			return canvas.rootCanvas.worldCamera;
		}

		#endregion

		#region Coroutines

		/// <summary>
		/// Calls step each frame with the fraction of duration gone, from 0 up to 1 (always ending on
		/// 1), then onComplete.
		/// </summary>
		public static IEnumerator DoForDuration(float duration, Action<float> step, Action onComplete = null)
		{
			float timer = 0f;
			while (timer < duration)
			{
				step(timer / duration);
				yield return null;
				timer += UnityEngine.Time.unscaledDeltaTime;
			}
			step(1f);
			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Fades the UI below target from alpha from to alpha to over duration, reporting each alpha
		/// it sets to onAlpha.
		/// </summary>
		public static IEnumerator Fade(Transform target, float to, float duration, float from = 0f, Action<float> onAlpha = null)
		{
			return DoForDuration(duration, t =>
			{
				float alpha = Mathf.Lerp(from, to, t);
				SetAlphaRecursively(target, alpha);
				if (onAlpha != null)
				{
					onAlpha(alpha);
				}
			});
		}

		/// <summary>
		/// Sets the alpha of every UI element at or below target, inactive ones included.
		/// </summary>
		public static void SetAlphaRecursively(Transform target, float alpha)
		{
			foreach (CanvasRenderer canvasRenderer in target.GetComponentsInChildren<CanvasRenderer>(true))
			{
				canvasRenderer.SetAlpha(alpha);
			}
		}

		#endregion
	}
}
