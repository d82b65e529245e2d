using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs in edit mode so the canvas is fitted to the viewport while editing as well.
/// </summary>
[ExecuteInEditMode] // In edit mode to set up object transforms
public class submenu_PvpLeagueChange : MonoBehaviour
{


    // Public methods

    public void Setup()
    {
        Core.Util.ScaleWorldCanvasToViewport(GetComponent<Canvas>(), Camera.main, false, false);
    }

    /// <summary>
    /// Refits each time the panel is enabled, so a change in screen size since the last showing is
    /// picked up.
    /// </summary>
    void OnEnable()
    {
        Setup();
    }
}
