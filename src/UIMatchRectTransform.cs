/*
 * Copies position, size and scale from a target RectTransform onto this one, on enable and every
 * frame, in edit mode too. Each of the three is switched on by its own flag. The Match*Event
 * methods can also be called directly, and each does nothing without a target.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class UIMatchRectTransform : MonoBehaviour 
{
	[SerializeField]
	private RectTransform m_Target = null;
	
	[SerializeField]
	private bool m_MatchPosition = false;
	[SerializeField]
	private bool m_MatchScale = false;
	
	[SerializeField]
	private bool m_MatchSize = false;
	[SerializeField]
	private bool m_MatchSizeWidth = true;
	[SerializeField]
	private bool m_MatchSizeHeight = true;
	[SerializeField]
	private Vector2 m_AddedSize = Vector2.zero;
	
	private RectTransform rectTransform = null;
	
	public void MatchPositionEvent()
	{
		if(m_Target == null)
		{
			return;
		}
		
		if(rectTransform == null)
		{
			rectTransform = transform as RectTransform;
		}
		
		// Sets the world position of the pivot, so the two pivots coincide.
		rectTransform.position = m_Target.position;
	}
	
	public void MatchSizeEvent()
	{
		if(m_Target == null)
		{
			return;
		}
		
		if(rectTransform == null)
		{
			rectTransform = transform as RectTransform;
		}
		
		// Width and height each have their own flag. Each size is the target's plus m_AddedSize,
		// so a 200-wide target with m_AddedSize.x 20 gives 220.
		if (m_MatchSizeWidth)
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_Target.rect.width + m_AddedSize.x);
		if (m_MatchSizeHeight)
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_Target.rect.height + m_AddedSize.y);
	}
	
	public void MatchScaleEvent()
	{		
		if(m_Target == null)
		{
			return;
		}
		
		if(rectTransform == null)
		{
			rectTransform = transform as RectTransform;
		}
		
		// Copies the local scale, so world scales match only when both parents share a scale.
		rectTransform.localScale = m_Target.localScale;
	}
	
	private void ApplyMatchingValues()
	{
		if(m_MatchPosition)
		{
			MatchPositionEvent();
		}
		
		if(m_MatchSize)
		{
			MatchSizeEvent();
		}
		
		if(m_MatchScale)
		{
			MatchScaleEvent();
		}
	}
	
	private void OnEnable()
	{
		ApplyMatchingValues();
	}
	
	private void Update()
	{
		ApplyMatchingValues();
	}
}
