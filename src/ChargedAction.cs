using UnityEngine;

/// <summary>
/// Signals the animation for another action state.
/// </summary>
public class ChargedAction : StateMachineBehaviour
{
    public bool m_StartCharging;

    /// <summary>
    /// Sets the animator's "chargingUp" bool to this state's flag whenever the state is entered.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool("chargingUp", m_StartCharging);
    }
}
