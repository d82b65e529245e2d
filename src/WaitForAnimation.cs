using UnityEngine;

/// <summary>
/// Allows you to wait until an animation has completed
/// before resuming world time (useful for effects while animating
/// in Sync with Animation mode).
/// </summary>
public class WaitForAnimation : StateMachineBehaviour
{
    /// <summary>
    /// Shared by every instance. Any state using this behaviour can set or clear the single global
    /// wait flag.
    /// </summary>
    public static bool waiting = false;

    private float elapsedTime = 0f;

    [SerializeField] private bool startWaitOnStateEnter = true;
    [SerializeField] private bool endWaitOnStateExit = true;
    [SerializeField] private float maxWaitTime = 2f;

    private void OnStateUpdate(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        // A maxWaitTime of zero or less disables the timeout checks. The wait then ends only on
        // state exit, or when something else clears the flag.
        if (!waiting || maxWaitTime <= 0f)
        {
            return;
        }

        elapsedTime += Time.deltaTime;
        // Ends the wait at the time cap, or for a non-looping clip once its length has passed. For
        // example, a 1.2 second clip with the default cap of 2 releases after 1.2 seconds.
        if (elapsedTime > maxWaitTime
            || (!animatorStateInfo.loop && elapsedTime > animatorStateInfo.length))
        {
            waiting = false;
        }
    }

    private void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        if (endWaitOnStateExit)
        {
            waiting = false;
        }
    }

    private void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        elapsedTime = 0f;
        if (startWaitOnStateEnter)
        {
            waiting = true;
        }
    }
}
