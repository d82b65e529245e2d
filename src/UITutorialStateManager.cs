/*
 * Tracks, for each tutorial UI type, whether it is enabled, glowing or indicated with text, and
 * pushes each change to the handlers registered for that type. Handlers join with CheckIn and
 * leave with CheckOut. Each Set method first updates its own set or map, then loops over that
 * type's handlers and prunes destroyed ones as it goes. Enabling a type also writes a persistent
 * seen flag to PlayerPrefs, which IsSeen reads together with intro progress and a fixed list of
 * types.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITutorialStateManager : Singleton<UITutorialStateManager>
{
    /// <summary>
    /// Joined with the enum name, for example TutorialSeen_Village_ButtonShop, to form each
    /// PlayerPrefs key.
    /// </summary>
    private static readonly string SEEN_PREFKEY = "TutorialSeen_";
    /// <summary>
    /// Only these types can report unseen; every other type counts as seen.
    /// </summary>
    private static readonly List<UITutorialType> NEEDS_TO_BE_SEEN = new List<UITutorialType>()
    {
        UITutorialType.Village_ButtonShop,
        UITutorialType.Village_ButtonArena,
        UITutorialType.Village_ButtonGuild,
        UITutorialType.Village_ButtonSummon,
        UITutorialType.Village_ButtonHeroes,
        UITutorialType.Village_ButtonWorld,
        UITutorialType.Village_ButtonGoals,
        UITutorialType.Village_ButtonMail,
        UITutorialType.Village_ButtonOptions,
        UITutorialType.Village_ButtonQuests,
        UITutorialType.Village_TopUI,
    };

    private HashSet<UITutorialType> m_EnabledObjects = new HashSet<UITutorialType>();
    private HashSet<UITutorialType> m_GlowingObjects = new HashSet<UITutorialType>();
    private Dictionary<UITutorialType, string> m_IndicatedObjects = new Dictionary<UITutorialType, string>();

    private Dictionary<UITutorialType, List<UITutorialStateHandler>> m_Handlers = new Dictionary<UITutorialType, List<UITutorialStateHandler>>();

    /// <summary>
    /// Creates the type's list on first use and ignores a handler already in it, so repeated
    /// check-ins do not cause duplicate notifications.
    /// </summary>
    public void CheckIn(UITutorialStateHandler handler)
    {
        if (!m_Handlers.ContainsKey(handler.MyUIType))
        {
            m_Handlers.Add(handler.MyUIType, new List<UITutorialStateHandler>());
        }
        if (!m_Handlers[handler.MyUIType].Contains(handler))
        {
            m_Handlers[handler.MyUIType].Add(handler);
        }
    }

    public void CheckOut(UITutorialStateHandler handler)
    {
        if (m_Handlers.ContainsKey(handler.MyUIType) && m_Handlers[handler.MyUIType] != null && m_Handlers[handler.MyUIType].Contains(handler))
        {
            m_Handlers[handler.MyUIType].Remove(handler);
        }
    }

    /// <summary>
    /// True once intro progress reaches the number of checkpoint keys, when the stored flag is 1,
    /// or when the type is outside NEEDS_TO_BE_SEEN. A listed button stays unseen mid-intro until
    /// SetEnabled marks it.
    /// </summary>
    public bool IsSeen(UITutorialType uiType)
    {
        return IntroTutorialManager.GetIntroTutorialProgress() >= IntroTutorialManager.checkpointKeys.Keys.Count
            || PlayerPrefs.GetInt(SEEN_PREFKEY + uiType.ToString(), 0) == 1
            || !NEEDS_TO_BE_SEEN.Contains(uiType);
    }

    public bool IsEnabled(UITutorialType uiType)
    {
        return m_EnabledObjects.Contains(uiType);
    }

    public bool IsGlowing(UITutorialType uiType)
    {
        return m_GlowingObjects.Contains(uiType);
    }

    public bool IsIndicated(UITutorialType uiType)
    {
        return m_IndicatedObjects.ContainsKey(uiType);
    }

    /// <summary>
    /// Returns null both for a type that is not indicated and for one indicated without text, so
    /// only IsIndicated tells those apart.
    /// </summary>
    public string GetIndicationText(UITutorialType uiType)
    {
        if (m_IndicatedObjects.ContainsKey(uiType))
        {
            return m_IndicatedObjects[uiType];
        }
        return null;
    }

    public void SetGlowing(UITutorialType uiType, bool glowing)
    {
        if (glowing)
        {
            m_GlowingObjects.Add(uiType);
        }
        else
        {
            m_GlowingObjects.Remove(uiType);
        }
        if (m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null)
        {
            for (int i = 0; i < m_Handlers[uiType].Count; i++)
            {
                if (m_Handlers[uiType][i] == null)
                {
                    //handlers removed should be handled by the gameObject DestroyEvent, but when closing the game component can
                    //get destroyed before the gameObject
                    m_Handlers[uiType].RemoveAt(i);
                    // Stepping back after RemoveAt keeps the element that slid into slot i from
                    // being skipped.
                    i--;
                    continue;
                }
                m_Handlers[uiType][i].SetGlowing(glowing);
            }
        }
    }

    public void SetIndicated(UITutorialType uiType, bool indicated, string text = null)
    {
        if (indicated)
        {
            // Add throws if the type is already indicated, so the type must be cleared with
            // indicated false before new text is set.
            m_IndicatedObjects.Add(uiType, text);
        }
        else
        {
            m_IndicatedObjects.Remove(uiType);
        }
        if (m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null)
        {
            for (int i = 0; i < m_Handlers[uiType].Count; i++)
            {
                if (m_Handlers[uiType][i] == null)
                {
                    //handlers removed should be handled by the gameObject DestroyEvent, but when closing the game component can
                    //get destroyed before the gameObject
                    m_Handlers[uiType].RemoveAt(i);
                    i--;
                    continue;
                }
                m_Handlers[uiType][i].SetIndicated(indicated, text);
            }
        }
    }

    public void SetEnabled(UITutorialType uiType, bool enabled, bool trySetActive = true)
    {
        if (enabled)
        {
            // The flag is written only on enable and is never cleared by disabling, so a type
            // stays seen across sessions once it has been enabled.
            PlayerPrefs.SetInt(SEEN_PREFKEY + uiType.ToString(), 1);
            m_EnabledObjects.Add(uiType);
        }
        else
        {
            m_EnabledObjects.Remove(uiType);
        }
        // With trySetActive false, only the enabled set and the seen flag change, and the handlers
        // are not told.
        if (trySetActive && m_Handlers.ContainsKey(uiType) && m_Handlers[uiType] != null)
        {
            for (int i = 0; i < m_Handlers[uiType].Count; i++)
            {
                if (m_Handlers[uiType][i] == null)
                {
                    //handlers removed should be handled by the gameObject DestroyEvent, but when closing the game component can
                    //get destroyed before the gameObject
                    m_Handlers[uiType].RemoveAt(i);
                    i--;
                    continue;
                }
                m_Handlers[uiType][i].SetInteractableState(enabled);
            }
        }
    }
}
