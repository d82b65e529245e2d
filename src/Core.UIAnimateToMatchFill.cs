/*
 * Animates this Image's fill from zero up to the target Image's fill over m_Duration seconds,
 * starting when PlayEvent is called.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIAnimateToMatchFill : MonoBehaviour
{
    [SerializeField]
    Image m_Target;

    [SerializeField]
    float m_Duration = 1f;

    Image m_Image;

    bool m_Playing;
    float m_Timer;

    public void PlayEvent()
    {
        m_Playing = true;
        m_Timer = 0f;
        SetFill(0f);
    }

    void SetFill(float delta)
    {
        if (m_Target == null)
        {
            return;
        }

        if (m_Image == null)
        {
            m_Image = GetComponent<Image>();
        }

        if (m_Image == null)
        {
            return;
        }

        // Lerp clamps delta to 0–1, so once the timer passes the duration the fill stays at the
        // target; e.g. 0.5 of 1 second with target 0.8 gives 0.4.
        m_Image.fillAmount = Mathf.Lerp(0f, m_Target.fillAmount, delta);
    }

    void Update()
    {
        if (!m_Playing)
        {
            return;
        }

        m_Timer += Time.deltaTime;
        SetFill(m_Timer / m_Duration);

        if(m_Timer > m_Duration)
        {
            m_Playing = false;
        }
    }
}
