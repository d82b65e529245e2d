/*
 * Moves this object between two world positions. SetPosition jumps there at once, while SetTarget
 * tweens there over 0.3 seconds with DOTween's DOMove. slideTarget.none does nothing in either.
 */
using UnityEngine;
using DG.Tweening;

public class UISlideToggle : MonoBehaviour
{
    public Vector3 m_Pos1;
    public Vector3 m_Pos2;

    private slideTarget m_TargetPos;

    public enum slideTarget : int { none = 0, to1 = 1, to2 = 2};

    public void SetPosition(slideTarget pos)
    {
        if (pos == slideTarget.to1)
        {
            this.gameObject.transform.position = m_Pos1;
        }
        if(pos == slideTarget.to2)
        {
            this.gameObject.transform.position = m_Pos2;
        }
    }

    public void SetTarget(slideTarget sTarget)
    {
        if(sTarget == slideTarget.to1)
        {
            this.gameObject.transform.DOMove(m_Pos1, 0.3f);
        }
        if(sTarget == slideTarget.to2)
        {
            this.gameObject.transform.DOMove(m_Pos2, 0.3f);
        }
    }
}
