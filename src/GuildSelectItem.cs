/*
 * A selectable list entry holding an ID; clicking only turns its own highlight on, and subclasses
 * may override each step.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildSelectItem : MonoBehaviour 
{
	public int ID;
	public Image highlight;
	
	#region Public Methods
	public virtual void Initialize(int id)
	{
		ID = id;
	}
	
	public virtual void Click()
	{
		SetHighlight(true);
	}
	
	public virtual void SetHighlight(bool enable)
	{
		highlight.enabled = enable;
	}
	#endregion
}
