using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the renderers of a model with the materials they came with, set up when the model joins a
/// battle (SetupShaders), so status looks laid over it can be taken off again.
/// </summary>
public class RendererInfoStorage : MonoBehaviour
{
	private readonly Dictionary<Renderer, Material[]> m_Materials = new Dictionary<Renderer, Material[]>();

	public void SetupShaders()
	{
		m_Materials.Clear();
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
		{
			m_Materials[renderer] = renderer.sharedMaterials;
		}
	}

	public Material[] GetOriginalMaterials(Renderer renderer)
	{
		Material[] materials;
		return m_Materials.TryGetValue(renderer, out materials) ? materials : null;
	}
}
