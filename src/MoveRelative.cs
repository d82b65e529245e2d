/*
 * On Start, tweens this object by the offset moveToPos over time seconds with the chosen ease.
 */
using UnityEngine;
using DG.Tweening;

public class MoveRelative : MonoBehaviour {
    public Vector3 moveToPos;
    public float time;
    public Ease ease;

    // Use this for initialization
    void Start () {
        transform.DOMove(moveToPos, time).SetEase(ease).SetRelative();
    }
}
