using UnityEngine;

public class LoadingContentFitter : MonoBehaviour { 
	private RectTransform m_Rect;
	public float m_AspectRatio = 1;

	void Awake() {
		m_Rect = transform as RectTransform;
	}

	void OnEnable () {
		// We use a custom content fitter because we want the content to ignore aspect ratio if we are in the correct area
		// We want the image to always scale to cover /at minimum/, either the horizontal or vertical dimension,
		// keeping its aspect ratio and being centered on the area.

		// Alternately, this is like an aspect ratio fitter where if the aspect ratio to maintain is equal or greater than
		// the current ratio, we don't limit the width, and vice versa. Except we always add "padding" or "margin" to the
		// the image to make i extend out of its area. 

		if(transform.parent == null) return;

		RectTransform pRect = transform.parent as RectTransform;
		Rect pRect2D = pRect.rect;
		float rectRatio = pRect2D.width / pRect2D.height;

		float rW = 0; // Width buffer
		float rH = 1; // Height buffer
		
		// A content ratio below the parent's matches the width and overflows vertically. Example:
		// parent 200×100 (ratio 2) and ratio 1 give 200×200, so the offsets are 0 and 50 on each
		// side.
		if( m_AspectRatio < rectRatio ) {
			rW = pRect2D.width;
			rH = ( 1 / m_AspectRatio ) * pRect2D.width;
		}
		else {
			rH = pRect2D.height;
			rW = ( m_AspectRatio ) * pRect2D.height;
		}

		// Only the overflow past the parent is kept, split evenly between the two sides so the
		// content stays centered.
		rW -= pRect2D.width;
		rH -= pRect2D.height;

		rW *= 0.5f;
		rH *= 0.5f;

		Vector2 bounds = new Vector2( rW, rH );
		m_Rect.anchorMin = Vector2.zero;
		m_Rect.anchorMax = Vector2.one;
		m_Rect.offsetMin = - bounds;
		m_Rect.offsetMax = bounds;
	}
}
