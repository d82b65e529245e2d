/*
 * Shows a popup portrait with a select button, pinned over a chosen avatar item. Setup stores the
 * target and character, snaps to the target and zooms in. Each LateUpdate keeps the popup on the
 * target and zooms it out when a click lands outside its rect. Awake must run before Setup, since
 * Setup uses m_RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class listItem_SelectedAvatar : MonoBehaviour
{
	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField] private Button m_SelectButton;

	private RectTransform m_RectTransform;
	private Transform m_TargetTransform;
	private Action<Character> m_OnSelect;
	
	private Character m_Character;
	
	private void Awake()
	{
		m_RectTransform = transform as RectTransform;
		m_SelectButton.onClick.AddListener(OnSelectButtonClicked);
	}
	
	private void LateUpdate()
	{
		// The press is tested against this rect using the parent canvas's camera; a press outside
		// zooms the popup out.
		if (Input.GetMouseButtonDown(0))
		{
			var c = GetComponentInParent<Canvas>();
			Camera cam = c.GetWorldCamera();
			if (!RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, Input.mousePosition, cam))
			{
				ZoopAnimation.StartZoop (this.gameObject, false, null);
			}
		}


		// Copies the target's position every frame, so the popup stays over the item when the
		// target moves.
		if (m_RectTransform.position != m_TargetTransform.position)
		{
			m_RectTransform.position = m_TargetTransform.position;
		}
	}

	public void SetSelectedCallback(Action<Character> callback)
	{
		m_OnSelect = callback;
	}

	public void Setup(listItem_Avatar target, Character character)
	{
		m_TargetTransform = target.transform;
		m_Character = character;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character);

		m_RectTransform.position = m_TargetTransform.position;
		
		ZoopAnimation.StartZoop(gameObject, true, null);
	}
	
	private void OnSelectButtonClicked()
	{
		// Clicks do nothing until SetSelectedCallback has set a callback.
		if(m_OnSelect != null)
			m_OnSelect(m_Character);
	}
}
