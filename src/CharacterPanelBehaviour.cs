/*
 * Only holds inspector-assigned references to a character panel's portrait, health bar, transform,
 * dead indicator and images.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanelBehaviour : MonoBehaviour 
{
	public Transform 				mPortrait;
	public HealthBarBehaviour 		mHealthBar;
	public RectTransform			mRectTransform;
	public Image					mDeadIndicator;
	public Image					mPanel;
}
