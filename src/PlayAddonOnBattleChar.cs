/*
 * Fires each addon prefab once on the BattleChar above the Animator when time in the state reaches
 * that addon's startDelay. OnStateEnter resets the clock and allocates one fired flag per addon.
 * OnStateUpdate adds the frame time and spawns any unfired addon whose delay has passed. Spawned
 * addons are not destroyed here; their own ttl ends them.
 */
using UnityEngine;
using Core;

public class PlayAddonOnBattleChar : StateMachineBehaviour
{
    public ActionBasicAddon[] addons;
    /// <summary>
    /// Parallel to addons by index; it stays null, and nothing fires, until OnStateEnter allocates
    /// it.
    /// </summary>
    private bool[] addonsFired;
    private float timePassed;
    Animator anim;

    private void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timePassed = 0;
        if (addons != null)
        {
            addonsFired = new bool[addons.Length];
            for (int i = 0; i < addonsFired.Length; i++)
                addonsFired[i] = false;
        }
        anim = animator;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        timePassed += Time.deltaTime;

        if (addonsFired != null)
        {
            for (int i = 0; i < addonsFired.Length; ++i)
            {
                if (!addonsFired[i] && addons[i] != null && timePassed >= addons[i].startDelay)
                {
                    // Marked as fired before the BattleChar lookup, so a missing BattleChar skips
                    // this addon for the rest of the state.
                    addonsFired[i] = true;

                    BattleChar battleChar = anim.GetComponentInParent<BattleChar>();
                    if (battleChar != null)
                        addBasicAddon(addons[i], battleChar.transform);
                }
            }
        }
    }

    private void addBasicAddon(ActionBasicAddon addon, Transform target)
    {
        Transform attachTo = null;
        if (!addon.attachTo.Equals(""))
            attachTo = findChildByName(addon.attachTo, target);

        var createdAddon = (ActionBasicAddon)Instantiate(addon, target.position, target.rotation);
        // With inheritLayer, Util.SetLayer gives the new object the BattleChar's layer.
        if (createdAddon.inheritLayer) Util.SetLayer(createdAddon.gameObject, target.gameObject.layer, true);
        if (attachTo != null && createdAddon != null)
        {
            createdAddon.transform.parent = attachTo;
            createdAddon.transform.localPosition = Vector3.zero;
            createdAddon.transform.localEulerAngles = Vector3.zero;
        }
    }

    private Transform findChildByName(string name, Transform parent)
    {
        Transform[] children = parent.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child.name.Equals(name))
            {
                return child;
            }
        }

        return null;
    }
}
