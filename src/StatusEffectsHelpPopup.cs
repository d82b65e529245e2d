/*
 * Popup that fades its canvas group in or out over 0.2 s on unscaled time, so it also animates
 * while the game is paused. Hide deactivates the object once the fade ends, and the close button
 * calls Hide.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectsHelpPopup : MonoBehaviour
{
    public GameObject popup;
    public GameObject positiveGroup;
    public GameObject negativeGroup;
    public GameObject lightRow;
    public GameObject darkRow;
    public Button closeButton;

    void Awake()
    {
        closeButton.onClick.AddListener(() =>
        {
            Hide();
        });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetUpdate(true);
    }

    public void Hide()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.DOFade(0, 0.2f).SetUpdate(true).OnComplete(() => gameObject.SetActive(false));
    }
}
