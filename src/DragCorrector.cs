/*
 * Scales the EventSystem drag threshold with screen DPI: at 420 DPI, 6 * 420 / 210 gives 12
 * pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragCorrector : MonoBehaviour {

    public int dragTH;
    public int baseTH = 6;
    public int basePPI = 210;

    private void Start() {
        dragTH = baseTH * (int)Screen.dpi / basePPI;
        EventSystem eventSystem = GetComponent<EventSystem>();
        if (eventSystem) {
            eventSystem.pixelDragThreshold = dragTH;
        }
    }

}
