using UnityEngine;
using Core;

/// <summary>
/// Adjusts the current time scale (Useful for slow motion effects in battle, for example).
/// Expects to receive a positive/valid value as this class is not designed to pause the game.
/// 
/// Expects a Float parameter called "timeScale" representing the new time scale.
/// An event with this value will be sent to the time scale manager.
/// </summary>
public class UpdateTimeScale : StateMachineBehaviour
{
    [SerializeField] private bool resetTimeScaleOnStateExit = true;

    /// <summary>
    /// Handle for the time event started on enter. Exit passes it to TimeScaleManager.EndTimeEvent.
    /// </summary>
    private int m_TimeEventHandle = TimeScaleManager.INVALID_HANDLE;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Reads the animator's "timeScale" float at enter, so the parameter must be set before
        // this state plays. A value of 0.5, for example, requests half speed.
        m_TimeEventHandle = TimeScaleManager.StartTimeEvent(animator.GetFloat("timeScale"), false);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        TimeScaleManager.EndTimeEvent(m_TimeEventHandle);
    }
}
