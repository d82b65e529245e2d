/*
 * Base MonoBehaviour for scripts that take over an ActionController's action. character and
 * targetChars forward to overrideActionController and read null while it is unset. Subclasses
 * override the startAction coroutine and set overrideCompleted, which callers poll through
 * isOverrideCompleted. addBasicAddon waits out a delay, spawns an effect at a target transform,
 * optionally parents it to a named child and mirrors it for flipped characters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Base class for Action Controller Override scripts.
/// </summary>
public abstract class ACOverride : MonoBehaviour
{
    [System.NonSerialized]
	public ActionController overrideActionController;
	/// <summary>
	/// Set only through setAC and kept apart from overrideActionController, which the properties
	/// read.
	/// </summary>
	protected ActionController ac;

	protected bool overrideCompleted = false;
	public delegate void doImmediateAction(int skillID, GameObject c, GameObject t);
	
	[System.NonSerialized]
	public bool playComboText = true;

    //Args
	public GameObject character { get { return overrideActionController == null ? null : overrideActionController.character; } set { if(overrideActionController != null) overrideActionController.character = value; } }
    //Action values
	public List<GameObject> targetChars { get { return overrideActionController == null ? null : overrideActionController.targetChars; } }

	public void setAC(ActionController ac) {
		this.ac = ac;
	}

	public virtual IEnumerator startAction(int targetIndex) {
		Debug.Log(name + " is starting action");
		yield break;
	}

	public bool HasTarget(GameObject target) {
		return targetChars != null ? targetChars.Contains(target) : false;
	}

	/// <summary>
	/// targetPos must carry a BattleChar, since its flip state is read after spawning. Example:
	/// getHitDelay 0.5 and startDelay 0.25 give a 0.75 s wait; a total within
	/// SUPER_LOW_PRECISION_EPSILON spawns without yielding.
	/// </summary>
	protected IEnumerator addBasicAddon(ActionBasicAddon addon, float getHitDelay, Transform targetPos) {
		Transform attachTo = null;
		if (!addon.attachTo.Equals (""))
			attachTo = findChildByName (addon.attachTo, targetPos);

		float delay = getHitDelay + addon.startDelay;
		if (delay > Core.Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds (delay);
		}

		ActionBasicAddon createdAddon = (ActionBasicAddon)Instantiate (addon, targetPos.position, targetPos.rotation);
		if (attachTo != null && createdAddon != null) {
			createdAddon.transform.parent = attachTo;

            createdAddon.gameObject.name = "actionAddon";
			createdAddon.transform.localPosition = Vector3.zero;
			createdAddon.transform.localEulerAngles = Vector3.zero;
		}

		// Mirrors the addon by turning it 180 degrees about local Y and negating its local Z
		// scale.
		if(targetPos.GetComponent<BattleChar>().wasCharFlipped() && createdAddon.flipIfCharFlipped) {
			createdAddon.transform.localEulerAngles = new Vector3(createdAddon.transform.localEulerAngles.x, createdAddon.transform.localEulerAngles.y+180, createdAddon.transform.localEulerAngles.z);
			createdAddon.transform.localScale = new Vector3(createdAddon.transform.localScale.x, createdAddon.transform.localScale.y, createdAddon.transform.localScale.z * -1);
		}
	}

	/// <summary>
	/// Returns the first depth-first match, which can be parent itself; inactive children are
	/// skipped.
	/// </summary>
	private Transform findChildByName(string name, Transform parent) {
		Transform[] children = parent.GetComponentsInChildren<Transform> ();
		foreach (Transform child in children) {
			if (child.name.Equals (name)) {
				return child;
			}
		}
		return null;
	}




	public bool isOverrideCompleted() {
		return overrideCompleted;
	}
}
