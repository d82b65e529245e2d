using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The device's back key (Escape) presses the button on this object, while this component is
/// enabled and the button can be pressed.
/// </summary>
[RequireComponent(typeof(Button))]
public class AndroidBackButton : MonoBehaviour
{
	private void Update()
	{
		if (!Input.GetKeyDown(KeyCode.Escape))
		{
			return;
		}
		Button button = GetComponent<Button>();
		if (button.IsActive() && button.interactable)
		{
			button.onClick.Invoke();
		}
	}
}
