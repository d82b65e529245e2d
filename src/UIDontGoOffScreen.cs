/*
 * Keeps a UI element fully on screen. When its screen rectangle crosses a screen edge, it moves to
 * the first entry of m_RepositionOptions at which it would fit, and stays put if none fits.
 * Reposition runs on enable and can be run for a whole hierarchy through RepositionAllChildren.
 */
using UnityEngine;

public class UIDontGoOffScreen : MonoBehaviour 
{
	private RectTransform m_RectTransform = null;
	
	[SerializeField]
	private RectTransform[] m_RepositionOptions = new RectTransform[0];
	
	public static void RepositionAllChildren(Transform transform)
	{
		// Without includeInactive, only active components are found, and Reposition itself skips
		// any that aren't active and enabled.
		UIDontGoOffScreen[] ongon = transform.GetComponentsInChildren<UIDontGoOffScreen>();
		
		for(int i = 0; i < ongon.Length; i++)
		{
			ongon[i].Reposition();
		}	
	}
	
	public void Reposition()
	{
		if(!isActiveAndEnabled)
		{
			return;
		}
		
		Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
		
		if(canvas == null)
		{
			return;
		}
	
		if(m_RectTransform == null)
		{
			m_RectTransform = transform as RectTransform;
		}

        Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);

        Rect r = Core.Util.ScreenRectForRectTransform(m_RectTransform, canvas);
				
		// Already fully on screen, so the current position is kept.
		if(IsOnScreen(screenRect, r))
		{
			return;
		}
		
		for(int i = 0; i < m_RepositionOptions.Length; i++)
		{
			Rect rr = Core.Util.ScreenRectForRectTransform(m_RepositionOptions[i], null);
			Vector2 optionCenter = rr.center;
			rr.size = r.size;
            // Predicts where this element would sit with its pivot on the option's center. With
            // pivot x 0 and width 100, the predicted center lies 50 units to the right of the
            // option's center.
            rr.center = optionCenter - new Vector2((m_RectTransform.pivot.x - 0.5f) * r.width, (m_RectTransform.pivot.y - 0.5f) * r.height);

            if (IsOnScreen(screenRect, rr))
			{
				m_RectTransform.position = m_RepositionOptions[i].position;
				return;
			}
		}
	}

	private bool IsOnScreen(Rect screenRect, Rect rect)
	{
		return rect.xMin >= screenRect.xMin && rect.xMax <= screenRect.xMax && rect.yMin >= screenRect.yMin && rect.yMax <= screenRect.yMax;
	}
	
	private void OnEnable()
	{
		Reposition();
	}
}
