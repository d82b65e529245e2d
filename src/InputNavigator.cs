/*
 * Moves UI focus with Tab to the selectable below the current one, or above it while either Shift
 * key is held, using the Selectable's own navigation lookup. If the target has an InputField, it
 * first receives a synthetic pointer click so the field activates. The EventSystem selection then
 * moves to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputNavigator : MonoBehaviour {
	EventSystem system;

	// Use this for initialization
	void Start () {
		system = EventSystem.current;
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Tab)) {
			Selectable next = null;

			GameObject currentObject = system != null ? system.currentSelectedGameObject : null;
			Selectable current = currentObject != null ? currentObject.GetComponent<Selectable>() : null;
			// With nothing selected, or a selection without a Selectable, Tab does nothing.
			if(current == null)
				return;
			
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				next = current.FindSelectableOnUp();
			else
				next = current.FindSelectableOnDown();

			if(next != null) {
				InputField inputfield = next.GetComponent<InputField>();
				if(inputfield != null) {
					inputfield.OnPointerClick(new PointerEventData(system));
				}

				system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
			}
		}
	}
}
