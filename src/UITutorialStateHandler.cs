using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marks a UI object (a village button, a menu button...) as a tutorial type: while enabled it is
/// checked in with the UITutorialStateManager, which tells it to glow, to show an indicator arrow
/// with text, and whether it may be pressed. A type may be pressed once it is enabled or seen.
/// </summary>
public class UITutorialStateHandler : MonoBehaviour
{
	[SerializeField] private UITutorialType m_UIType = UITutorialType.UNSET;

	private GameObject m_Glow;
	private GameObject m_Indicator;

	public UITutorialType MyUIType
	{
		get { return m_UIType; }
	}

	/// <summary>
	/// True when the object has no handler, or when its type may be pressed.
	/// </summary>
	public static bool IsEnabled(GameObject gameObject)
	{
		UITutorialStateHandler[] handlers = gameObject.GetComponents<UITutorialStateHandler>();
		return handlers.Length == 0 || handlers[0].IsTypeEnabled();
	}

	public void SetUIType(UITutorialType uiType)
	{
		Singleton<UITutorialStateManager>.Instance.CheckOut(this);
		m_UIType = uiType;
		CheckIn();
	}

	public void SetGlowing(bool glowing)
	{
		if (glowing && m_Glow == null)
		{
			m_Glow = UITutorialIndicator.CreateGlowIndicator(transform, Vector2.zero, Vector2.zero);
		}
		else if (!glowing && m_Glow != null)
		{
			Destroy(m_Glow);
			m_Glow = null;
		}
	}

	public void SetIndicated(bool indicated, string text)
	{
		if (m_Indicator != null)
		{
			Destroy(m_Indicator);
			m_Indicator = null;
		}
		if (indicated)
		{
			m_Indicator = UITutorialIndicator.CreateArrowIndicator(transform as RectTransform, Vector2.zero, text);
		}
	}

	public void SetInteractableState(bool interactable)
	{
		foreach (Selectable selectable in GetComponents<Selectable>())
		{
			selectable.interactable = interactable;
		}
	}

	/// <summary>
	/// Presses the button on this object, as a tap would.
	/// </summary>
	public void InvokeClickTargetButton()
	{
		foreach (Button button in GetComponents<Button>())
		{
			button.onClick.Invoke();
		}
	}

	private bool IsTypeEnabled()
	{
		UITutorialStateManager manager = Singleton<UITutorialStateManager>.Instance;
		return manager.IsEnabled(m_UIType) || manager.IsSeen(m_UIType);
	}

	/// <summary>
	/// Takes the type's present state from the manager.
	/// </summary>
	private void CheckIn()
	{
		UITutorialStateManager manager = Singleton<UITutorialStateManager>.Instance;
		manager.CheckIn(this);
		SetGlowing(manager.IsGlowing(m_UIType));
		SetIndicated(manager.IsIndicated(m_UIType), manager.GetIndicationText(m_UIType));
		SetInteractableState(IsTypeEnabled());
	}

	private void OnEnable()
	{
		CheckIn();
	}

	private void OnDestroy()
	{
		Singleton<UITutorialStateManager>.Instance.CheckOut(this);
	}
}
