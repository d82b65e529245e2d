/*
 * Pulses the Image on this object. Each frame a repeating timer is turned into a triangle wave,
 * lerped between m_AlphaMin and m_AlphaMax, and passed through UITintable.SetBaseColor.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class UIPulse : MonoBehaviour
{
    private static readonly float PULSE_PERIOD = 1.25f; 

    public float m_AlphaMin;
    public float m_AlphaMax = 1;
    public float overridePulsePeriod;

    private Image m_Image;
    private float m_Timer;

    void Start()
    {
        m_Image = GetComponent<Image>();
    }

    private void LateUpdate()
    {
        // An override of zero means the default 1.25-second period is used.
        float period = overridePulsePeriod == 0 ? PULSE_PERIOD : overridePulsePeriod;
        m_Timer = (m_Timer + Time.deltaTime).Mod(period);
        float halfPeriod = period * .5f;
        // current is 1 at the start of the period, 0 at its middle and 1 again at its end. With a
        // period of 1.25, halfPeriod is 0.625, so a timer of 0.3125 gives 0.5.
        float current = Mathf.Abs(m_Timer - halfPeriod) / halfPeriod;
        UITintable.SetBaseColor(m_Image, m_Image.color.NewColor(Mathf.Lerp(m_AlphaMin, m_AlphaMax, current)));
    }
}
