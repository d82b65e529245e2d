/*
 * Greys out a UI element, and by default its children, by swapping each graphic's material for a
 * shared greyscale material and back. SetDesaturated adds the component when it's missing. The
 * first SetGreyscaled call caches the graphics, and each graphic's first material is remembered by
 * its array index so that turning greyscale off can restore it. Text also has its alpha set to
 * 0.65 when greyed and 1 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIDesaturater : MonoBehaviour {
	private MaskableGraphic[] elements;
	/// <summary>
	/// One instance, loaded from Resources, is shared by every UIDesaturater.
	/// </summary>
	private static Material greyScaledMaterial = null;
	[SerializeField] private bool includeChildren = true;
	[SerializeField] private List<MaskableGraphic> childrenToIgnore = new List<MaskableGraphic>();
	private Dictionary<int, Material> originalMaterials = new Dictionary<int, Material>();

	public static void SetDesaturated(GameObject gameObject, bool desaturated)
	{
		UIDesaturater button = gameObject.GetComponent<UIDesaturater>();
		
		if(button == null)
		{
			button = gameObject.AddComponent<UIDesaturater>();
		}

        button.SetGreyscaled(desaturated);
	}

	private void Init()
	{
		if(greyScaledMaterial == null)
		{
			greyScaledMaterial = Instantiate(Resources.Load("UI/Materials/Mat_Greyscale") as Material);
		}

		if(includeChildren)
		{
			// Includes inactive children. The list is fixed at the first call, so graphics added
			// later aren't affected.
			elements = GetComponentsInChildren<MaskableGraphic>(true);
		}
		else
		{
			elements = GetComponents<MaskableGraphic>();
		}
	}
	
	public void SetGreyscaled(bool greyscale)
	{
        if (elements == null) 
        {
            Init();
        }

		for(int i = 0; i < elements.Length; i++)
		{
			if (childrenToIgnore.Contains(elements[i])) continue;
			// Records the material before any swap, so the first greyscale call stores the
			// original.
			if(elements[i].material != null && !originalMaterials.ContainsKey(i))
			{
				originalMaterials.Add(i, elements[i].material);
			}

			if(greyscale == false && originalMaterials.ContainsKey(i))
			{
                if(elements[i] != null && elements[i].material != null && originalMaterials[i] != null)
			    {
				    elements[i].material = originalMaterials[i];
                }
			}
			else
			{
                if(elements[i] != null && elements[i].material != null)
                {
				    // With no recorded original, switching greyscale off assigns null, which
				    // leaves the graphic on its default material.
				    elements[i].material = greyscale ? greyScaledMaterial : null;
                }
			}
			
			// This is an exact type match, so subclasses of Text keep their alpha.
			if(elements[i].GetType() == typeof(Text))
			{
				(elements[i] as Text).color = greyscale ? new Color(elements[i].color.r, elements[i].color.g, elements[i].color.b, .65f) : new Color(elements[i].color.r, elements[i].color.g, elements[i].color.b, 1f);
			}
		}
	}
}
