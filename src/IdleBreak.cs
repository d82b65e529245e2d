/*
 * Counts entries into an animator state and, once the count exceeds minLoopsBeforeBreak plus a
 * random extra, fires idleBreak with a random idleBreakPct from 0 to 100.
 */
using UnityEngine;

//note: to use this, you must have the script in your animator controller
public class IdleBreak : StateMachineBehaviour
{
	public static bool s_IdleBreaksOff = false;

	public int minLoopsBeforeBreak = 3;
	public int randomAdditionalLoopsBeforeBreak = 3;

	int loopsSinceBreak = 0;
	int randomLoops = -1;

	private void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(randomLoops == -1)
		{
			// The int overload excludes the maximum, so the default gives 0 to 2. With 0, the
			// break fires on the fifth entry.
			randomLoops = Random.Range(0, randomAdditionalLoopsBeforeBreak);
		}

		// The extra loops are still rolled while breaks are off, but the counter does not advance.
		if(s_IdleBreaksOff)
			return;

		if(loopsSinceBreak > minLoopsBeforeBreak + randomLoops)
		{
			randomLoops = -1;
			animator.SetFloat("idleBreakPct", Random.Range(0f, 100f));
			animator.SetTrigger("idleBreak");
			loopsSinceBreak = 0;
		}
		else
		{
			loopsSinceBreak++;
		}
	}
}
