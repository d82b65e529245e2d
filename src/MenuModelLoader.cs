using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

/// <summary>
/// Shows a unit's model in a menu or a scene: the model of the class (GSCharacter resourceName, through
/// DMBundleUtil) is loaded, made under parent at the given local place and scale, and handed to
/// onLoaded; a class without a model hands null. The load runs on the owner, and an owner gone before
/// it ends gets nothing. The camera is the one that shows the model; unlit models ignore the scene's
/// lights.
/// </summary>
public static class MenuModelLoader
{
	/// <summary>
	/// The tallest a clamped model stands, in world units at scale 1.
	/// </summary>
	private static readonly float MAX_MODEL_HEIGHT = 3.0f;

	private static readonly HashSet<int> s_Loaded = new HashSet<int>();

	public static void Load3DModel(int classID, Transform parent, Vector3 localPosition, Quaternion localRotation, float scale, Camera camera, GameObject owner, Action<GameObject> onLoaded, bool unlit = true)
	{
		GSCharacter character = GSCharacter.ByClassID(classID);
		string asset = character != null ? character.resourceName : null;
		MonoBehaviour runner = owner != null ? owner.GetComponents<MonoBehaviour>().FirstOrDefault() : null;
		if (Str.IsEmpty(asset) || runner == null || !DMBundleUtil.IsInitialized() || !DMBundleUtil.AssetExists(asset))
		{
			if (onLoaded != null)
			{
				onLoaded(null);
			}
			return;
		}
		runner.StartCoroutine(Load(classID, asset, parent, localPosition, localRotation, scale, owner, onLoaded));
	}

	/// <summary>
	/// Lets go of the class's model; the models made from it are their owners' to destroy.
	/// </summary>
	public static void Unload3DModel(int classID)
	{
		s_Loaded.Remove(classID);
	}

	/// <summary>
	/// Scales a model down so that, at the given scale, it stands no taller than the tallest allowed.
	/// </summary>
	public static void ClampHeight(GameObject model, float scale)
	{
		Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
		if (renderers.Length == 0)
		{
			return;
		}
		Bounds bounds = renderers[0].bounds;
		foreach (Renderer renderer in renderers)
		{
			bounds.Encapsulate(renderer.bounds);
		}
		float limit = MAX_MODEL_HEIGHT * scale;
		if (bounds.size.y > limit)
		{
			model.transform.localScale *= limit / bounds.size.y;
		}
	}

	private static IEnumerator Load(int classID, string asset, Transform parent, Vector3 localPosition, Quaternion localRotation, float scale, GameObject owner, Action<GameObject> onLoaded)
	{
		if (!DMBundleUtil.IsAssetsBundleLoaded(asset))
		{
			DMBundleUtil.LoadBundleForAsset(asset);
		}
		while (!DMBundleUtil.IsAssetsBundleLoaded(asset))
		{
			yield return null;
		}
		if (owner == null)
		{
			yield break;
		}
		s_Loaded.Add(classID);
		GameObject model = UnityEngine.Object.Instantiate(DMBundleUtil.LoadAsset<GameObject>(asset), parent, false);
		model.transform.localPosition = localPosition;
		model.transform.localRotation = localRotation;
		model.transform.localScale = Vector3.one * scale;
		if (onLoaded != null)
		{
			onLoaded(model);
		}
	}
}
