/*
 * Loops a fade back and forth: each completion flips m_Reverse and starts the opposite fade,
 * alternating forward and reverse.
 */
using UnityEngine;
using UnityEngine.UI;

public class Pulse : MonoBehaviour
{
    public FadeBehaviour.FadeTarget m_FadeTarget;
    public FadeBehaviour.FadeDetails m_FadeDetails;
    FadeBehaviour.FadeDetails m_ReverseFadeDetails;

    bool m_Reverse = false;

    void Start()
    {
        m_FadeDetails.onComplete.AddListener(() => LoopPulse());
        m_FadeTarget.StartFade(m_FadeDetails, false, true);

        m_ReverseFadeDetails = m_FadeTarget.InstantiateReverseFade(m_FadeDetails);
        m_ReverseFadeDetails.onComplete.AddListener(() => LoopPulse());
    }

    void LoopPulse()
    {
        // m_Reverse starts false, so the first completion starts the reverse fade.
        m_Reverse = !m_Reverse;

        if(m_Reverse)
        {
            m_FadeTarget.StartFade(m_ReverseFadeDetails, false, true);
        }
        else
        {
            m_FadeTarget.StartFade(m_FadeDetails, false, true);
        }
    }
}
