/*
 * Expands or collapses a UI item between two stored sizes and tracks its state through a short
 * DOTween resize. ToggleState and SetState both start SetStateRoutine. The routine marks the item
 * inTransition, sets the base rect size at once, and resizes the main rect either instantly or
 * over 0.08 seconds. It then shows or hides the extra content and records the final state once the
 * wait ends. Each request also asks an enclosing ScrollBox to re-sort.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class ExpandableListItem : MonoBehaviour
{
	public enum MenuState{ inTransition, open, closed };

	[SerializeField]
	RectTransform m_RectTrans;
	[SerializeField]
	RectTransform m_RectBase;
	[SerializeField]
	GameObject m_HiddenExpandContent;
	[SerializeField]
	Vector2 m_OpenPos;
	[SerializeField]
	Vector2 m_ClosedPos;
	MenuState m_CurrentState = MenuState.closed;
	/// <summary>
	/// Holds the requested state, so IsOpen already answers true while an opening resize is still
	/// running.
	/// </summary>
	MenuState m_CurrentTargetState = MenuState.closed;
	Coroutine m_StateRoutine;

	void Awake()
	{
		SetState( MenuState.closed, true );
	}

	public bool IsOpen()
	{
		return m_CurrentTargetState == ExpandableListItem.MenuState.open || m_CurrentState == ExpandableListItem.MenuState.open;
	}
	
	public void ToggleState()
	{
		// While the item is inTransition neither branch runs, so a toggle during the animation
		// only re-sorts.
		if( m_CurrentState == MenuState.closed ) {
			m_CurrentTargetState = MenuState.open;
			StopCoroutine( "SetStateRoutine" );
			m_StateRoutine = StartCoroutine( SetStateRoutine( MenuState.open, false ) );
		}
		else if( m_CurrentState == MenuState.open ) {
			m_CurrentTargetState = MenuState.closed;
			StopCoroutine( "SetStateRoutine" );
			m_StateRoutine = StartCoroutine( SetStateRoutine( MenuState.closed, false ) );
		}
		
		SortBox();
	}

	public void SetState( MenuState m, bool instant )
	{
		m_CurrentTargetState = m;
		if( m_StateRoutine != null )
			StopCoroutine( m_StateRoutine );
		if( m_RectTrans != null )
			m_RectTrans.DOKill();
		// The target state is still recorded here, but the sizes stay unchanged, because an
		// inactive object cannot run a coroutine.
		if( !gameObject.activeInHierarchy )
			return;
		m_StateRoutine = StartCoroutine( SetStateRoutine( m, instant ) );
		SortBox();
	}

	void SortBox()
	{
		if( GetComponentInParent<ScrollBox>() != null ) {
			GetComponentInParent<ScrollBox>().Sort( false );
		}
	}
	
	IEnumerator SetStateRoutine( MenuState m, bool instant )
	{
		// Requesting the state already reached does nothing, so Awake's instant close on a fresh
		// item, which starts closed, leaves the authored sizes alone.
		if( m_CurrentState == m )
			yield break;
		m_CurrentState = MenuState.inTransition;
		float animTime = ( instant ) ? 0.0f : 0.08f;
		
		switch( m ) {
		case MenuState.open:
			if( m_RectBase != null )
				m_RectBase.sizeDelta = m_OpenPos;
			if( instant ) {
				if( m_RectTrans != null )
					m_RectTrans.sizeDelta = m_OpenPos;
			}
			else {
				if( m_RectTrans != null )
					m_RectTrans.DOSizeDelta( m_OpenPos, animTime, false ).OnComplete( ()=> { if( m_HiddenExpandContent ) m_HiddenExpandContent.SetActive( true ); } );
			}			
			if( m_HiddenExpandContent )
				m_HiddenExpandContent.SetActive( true );
			break;
		case MenuState.closed:
			if( m_RectBase != null )
				m_RectBase.sizeDelta = m_ClosedPos;
			if( instant ) {
				if( m_RectTrans != null )
					m_RectTrans.sizeDelta = m_ClosedPos;
			}
			else {
				if( m_RectTrans != null )
					m_RectTrans.DOSizeDelta( m_ClosedPos, animTime, false ).OnComplete( ()=> { if( m_HiddenExpandContent ) m_HiddenExpandContent.SetActive( false ); } );
			}
			if( m_HiddenExpandContent )
				m_HiddenExpandContent.SetActive( false );
			break;
		default:
			break;
		}

		if( animTime > 0 ) {
			yield return new WaitForSeconds( animTime );
		}
		m_CurrentState = m;
	}
}
