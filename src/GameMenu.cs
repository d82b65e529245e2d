/*
 * Provides the base behavior for village menus: opening and closing with a zoop animation, and
 * blocking input while that animation runs. Subclasses override the empty virtual hooks.
 * m_MenuType must be set before CloseMenu runs, because VillageManager uses that value to close
 * this menu.
 */
using System;
using UnityEngine;

public class GameMenu : MonoBehaviour
{
    [NonSerialized]
    public VillageManager.MenuType m_MenuType;

    private CanvasGroup canvasGroup;

    public bool zoopClosed = true;

    public GameMenu()
    {
    }

    /// <summary>
    /// When zoopClosed is true, the close request goes to VillageManager only after the closing
    /// animation finishes. When it is false, the menu closes at once. In both cases UpdateReadout
    /// is called right away, without waiting for the animation.
    /// </summary>
    public virtual void CloseMenu()
    {
        if (!zoopClosed)
        {
            VillageManager.Instance.CloseMenu(m_MenuType);
        }
        else
        {
            ZoopAnimation.StartZoop(base.gameObject, false, delegate
            {
                VillageManager.Instance.CloseMenu(m_MenuType);
            });
        }
        if (VillageManager.Instance)
        {
            VillageManager.Instance.UpdateReadout();
        }
    }

    public virtual bool DestroyOnClose()
    {
        return true;
    }

    public virtual void Initialize()
    {
    }

    public virtual void OnEnterVillage()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    public virtual void OnMenuClose()
    {
    }

    public virtual void OpenMenu()
    {
        ZoopAnimation.StartZoop(base.gameObject, true, null);
    }

    protected virtual void Update()
    {
        // Looks up the CanvasGroup lazily and keeps it, so GetComponent runs each frame only while
        // no group has been found.
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        if (canvasGroup != null)
        {
            // Turns interaction off while a zoop animation is running on this object, so the menu
            // ignores taps during its open or close animation.
            canvasGroup.interactable = !ZoopAnimation.CheckForZoop(base.gameObject);
        }
    }

    public virtual void UpdateAfterRessuply()
    {
    }
}
