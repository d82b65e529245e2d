/*
 * Forwards clicks on the required Button to a callback, passing this button's affinity string, and
 * shows or hides a glow object whose starting state comes from a serialized flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Button))]
public class SortHeroesButton : MonoBehaviour
{
    [SerializeField] private GameObject m_GlowObject;
    [SerializeField] private string m_Affinity = string.Empty;
    [SerializeField] private bool m_StartGlowActive = false;

    private Button m_Button;
    private Action<string> m_OnClickCallback;

    public string GetAffinity() { return m_Affinity; }

    void Awake()
    {
        m_Button = GetComponent<Button>();
        // The listener is added once here, and clicks before SetOnClickCallback is called do
        // nothing because the callback is still null.
        m_Button.onClick.AddListener(OnButtonClicked);

        m_GlowObject.SetActive(m_StartGlowActive);
    }

    public void SetOnClickCallback(Action<string> callback)
    {
        m_OnClickCallback = callback;
    }

    public void SetGlowActive(bool active)
    {
        m_GlowObject.SetActive(active);
    }

    void OnButtonClicked()
    {
        if (m_OnClickCallback != null)
            m_OnClickCallback(m_Affinity);
    }
}
