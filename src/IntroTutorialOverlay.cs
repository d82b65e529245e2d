/*
 * Drives the tutorial overlay: a black cover that can be faded, a focus gradient and property
 * dialogs placed by anchors, and an input gate. SetAllowedButtons turns on a raycast-blocking
 * image and stores the permitted UITutorialType values. Update then forwards each click to
 * matching UITutorialStateHandler objects under the pointer, until ClearUITutorialRequiredTarget
 * drops the list. Overlay buttons set overlayButtonPressed or fire SpecialActionComplete, and
 * outside code polls or waits on these.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IntroTutorialOverlay : MonoBehaviour
{
    public Button skipButton;

    public UITutorialLabel labelPrefab;

    public Image blackCover;

    /// <summary>
    /// Set by ButtonOverlayPressed and never cleared here, so whoever waits on it must reset it.
    /// </summary>
    public bool overlayButtonPressed;
    public Button overlayButton;

    public SkeletonGraphic glowFocusSkeleton;

    [SerializeField]
    private GameObject focusGradient;
    [SerializeField]
    private GameObject focusGradientTextContainer;
    [SerializeField]
    private Text txtFocusGradient;

    public GameObject specialActionKey;
    public GameObject specialActionKey2;
    public GameObject specialActionMap;
    public GameObject specialActionBack;
    public GameObject specialActionDefeatPotions;
    public GameObject specialActionPropertyWheel;
    public GameObject specialActionPropertyDialog;
    public GameObject specialActionSlot4UnlockAnim;
    public GameObject specialActionPropertyDialog_Strong;
    public GameObject specialActionPropertyDialog_Weak;


    /// <summary>
    /// Callback fired by ButtonMap and ButtonBack before they hide their special-action object;
    /// when it is left null, the buttons only hide.
    /// </summary>
    public delegate void OnSpecialActionComplete();
    public OnSpecialActionComplete SpecialActionComplete;

    public Transform m_SafeZoneParent;
    public Transform m_FullscreenParent;
    public Transform m_TutorialElements;


    // Tutorial 2.0 begin

    public RectTransform keyTarget;

    public GameObject keyDemoAnimation;
    public GameObject tapToAttack;
    public ZoopAnimation zoopAnim;
    public ZoopAnimation zoopTapToAttack;
    public ZoopAnimation zoopUseAoe;
    public Text zoopUseAoeTextHead;
    public Text zoopUseAoeTextBody;
    public ZoopAnimation zoopDefeatPotions;
    public GameObject potion;

    [SerializeField]
    private Image tutorialInputBlocker;
    /// <summary>
    /// Non-null only between SetAllowedButtons and ClearUITutorialRequiredTarget; Update ignores
    /// clicks while it is null.
    /// </summary>
    UITutorialType[] allowedButtons;

    public GameObject SelectEnemiesArrows;
    public RectTransform arrowGeneral;
    public RectTransform arrowParent;
    public RectTransform arrowGeneralTextBox;
    public Text arrowGeneralText;

    public GameObject dragHero_Map;
    public GameObject dragHero_MapFourthSlot;
    public GameObject dragHero_SideQuest;

    float keyAnimationTimer = float.PositiveInfinity;
    Vector3 droppedKeyPosition = Vector3.zero;
    bool wasDraggingKey = false;

    // Tutorial 2.0 end

	public void SetUseSafeZone(bool useSafeZone)
	{
        // Already under the wanted parent: nothing to do. SetParent is passed false, so local
        // position and scale are kept relative to the new parent rather than the world.
        if (useSafeZone == (m_TutorialElements.parent == m_SafeZoneParent))
            return;
        
        if (useSafeZone)
            m_TutorialElements.SetParent(m_SafeZoneParent, false);
        else
            m_TutorialElements.SetParent(m_FullscreenParent, false);
	}

    void Update()
    {
        // Only the frame the primary button goes down counts, and only while an allowed-button
        // list is set.
        if (Input.GetMouseButtonDown(0) && allowedButtons != null)
        {

            // pointerId -1 is the left mouse button in Unity's pointer events.
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                pointerId = -1,
            };
            pointerData.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();

            if(pointerData != null && EventSystem.current != null)
            {
                // Collects every UI hit under the pointer, not just the top one, so a handler
                // stays reachable beneath the input blocker.
                EventSystem.current.RaycastAll(pointerData, results);

                if(results.Count > 0)
                {
                    foreach(RaycastResult r in results)
                    {
                        if(r.gameObject.GetComponent<UITutorialStateHandler>() != null)
                        {
                            UITutorialStateHandler handler = r.gameObject.GetComponent<UITutorialStateHandler>();

                            // A handler is invoked once per matching entry, so a type listed twice
                            // in allowedButtons clicks it twice.
                            foreach(UITutorialType type in allowedButtons)
                            {
                                if (handler.MyUIType == type)
                                {
                                    handler.InvokeClickTargetButton();
                                }
                            }
                        }
                    }
                }

            }
        }
    }

    public void Focus(Vector2 anchorPosition, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector3 scale, string text = null)
    {
        focusGradient.SetActive(true);
        // A null text hides the label container; an empty string still shows it.
        focusGradientTextContainer.SetActive(text != null ? true : false);
        if (text != null) {
            txtFocusGradient.text = text;
        }

        // Callers give the gradient's full layout. For example, anchorMin and anchorMax both at
        // (0.5,0.5) with anchorPosition (0,100) put its pivot 100 units above the parent's centre.
        RectTransform rt = focusGradient.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.pivot = pivot;
        rt.anchoredPosition = anchorPosition;
        rt.localScale = scale;
    }

    public void HideFocus()
    {
        focusGradient.SetActive(false);
    }

    public void SetAllowedButtons(UITutorialType[] uiTypes)
    {
        // The blocker catches raycasts so ordinary clicks stop on it; Update then forwards clicks
        // only to the permitted types.
        tutorialInputBlocker.gameObject.SetActive(true);
        allowedButtons = uiTypes;
        tutorialInputBlocker.raycastTarget = true;
    }

    public void ClearUITutorialRequiredTarget()
    {
        allowedButtons = null;
        tutorialInputBlocker.raycastTarget = false;
    }

    public void ShowSpecialActionPropertyDialog(bool strongOrWeak, Vector2 anchoredPosition)
    {
        // True shows the strong dialog and false the weak one. The other dialog is hidden, and
        // only the shown one is moved.
        if(strongOrWeak)
        {
            specialActionPropertyDialog_Strong.SetActive(true);
            specialActionPropertyDialog_Weak.SetActive(false);
            RectTransform rt = specialActionPropertyDialog_Strong.transform as RectTransform;
            rt.anchoredPosition = anchoredPosition;
        }
        else
        {
            specialActionPropertyDialog_Strong.SetActive(false);
            specialActionPropertyDialog_Weak.SetActive(true);
            RectTransform rt = specialActionPropertyDialog_Weak.transform as RectTransform;
            rt.anchoredPosition = anchoredPosition;
        }
    }

    public void SetOverlayBlack()
    {
        blackCover.color = new Color(blackCover.color.r, blackCover.color.g, blackCover.color.b, 1.0f);
    }

    public IEnumerator FadeOverlay(float alpha, float duration)
    {
        Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!!!! [INTRO FADING OVERLAY]: currentAlpha: "+blackCover.color.a+" targetAlpha: "+alpha+" duration: "+duration);
        // Returns at once when the cover already has exactly the target alpha.
        if(alpha == blackCover.color.a)
        {
            yield break;
        }

        float timeStart = Time.time;

        Color c = blackCover.color;
        float alphaDest = alpha;
        float alphaStart = blackCover.color.a;
        float alphaDif = (alphaDest - alphaStart);

        // A click ends the fade early; the lines after the loop then snap alpha to the target.
        while (!Input.GetMouseButtonDown(0))
        {
            float diffInSec = (Time.time - timeStart);

            // Linear fade. For example, going from 0 to 1 over 2 seconds, at 0.5 s the alpha is 0
            // + 0.5/2*1 = 0.25.
            c.a = alphaStart + (diffInSec / duration * alphaDif);

            blackCover.color = c;

            // Checked after the write, so the last frame can overshoot slightly before the snap
            // below. A zero duration leaves the loop on the first pass.
            if (diffInSec >= duration)
                break;

            yield return null;
        }

        c = blackCover.color;
        c.a = alphaDest;
        blackCover.color = c;
    }

    public void ButtonOverlayPressed()
    {
        overlayButtonPressed = true;
    }

    /// <summary>
    /// Map and back both notify SpecialActionComplete first, then hide their own object.
    /// </summary>
    public void ButtonMap()
    {
        if(SpecialActionComplete != null)
        {
            SpecialActionComplete();
        }
        specialActionMap.SetActive(false);
    }

    public void ButtonBack()
    {
        if (SpecialActionComplete != null)
        {
            SpecialActionComplete();
        }
        specialActionBack.SetActive(false);
    }
}
