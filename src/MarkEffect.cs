/*
 * On VFX cleanup, fires the Death trigger on the first animator under the mark's FX object
 * (inactive children included), logging an error when either is missing.
 */
using UnityEngine;


public class MarkEffect : Effect
{
	public MarkEffect()
		: base()
	{
	}


	public override void VFXCleanUp(float delay = 0.0f)
	{
		if (effectFXGameObject != null)
		{
			Animator animator = effectFXGameObject.GetComponentInChildren<Animator>(true);
			if (animator != null)
			{
				animator.SetTrigger(ANIMATOR_TRIGGER_DEATH);
			}
			else
			{
				Debug.LogError("MarkEffect.CleanUp: No animator exists on " + effectFXGameObject.name + ".", effectFXGameObject);
			}
		}
		else
		{
			Debug.LogError("MarkEffect.CleanUp: Effect FX object is null.");
		}

		// The base cleanup still runs, delayed by the requested delay plus 0.8.
		base.VFXCleanUp(delay + 0.8f);
	}
	private static readonly int ANIMATOR_TRIGGER_DEATH = Animator.StringToHash("Death");
}
