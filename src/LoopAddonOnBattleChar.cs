/*
 * Keeps addon effects repeating on the BattleChar above the Animator while a state plays. Entering
 * the state builds one AddonHandler per non-null prefab, each state update advances every handler,
 * and exit destroys the live addons and drops the handlers. A handler spawns its addon once
 * startDelay has passed; when the addon's own ttl destroys it, the handler resets and spawns again
 * after another delay.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Attaches an Addon prefab to the BattleChar this animation graph is controlling.
/// </summary>
public class LoopAddonOnBattleChar : StateMachineBehaviour
{
    private Animator m_Animator;
    public ActionBasicAddon[] m_AddonPrefabs = new ActionBasicAddon[0];
    /// <summary>
    /// Filled on each state enter and cleared on exit, so re-entering the state starts with fresh
    /// handlers.
    /// </summary>
    private List<AddonHandler> m_AddonHandlers = new List<AddonHandler>();

    #region Helper Classes

    /// <summary>
    /// Addon Helper.
    /// </summary>
    private class AddonHandler
    {
        private ActionBasicAddon m_AddonPrefab;
        /// <summary>
        /// Live instance; Unity's null comparison turns true once the addon destroys itself.
        /// </summary>
        private ActionBasicAddon m_Addon;

        private float m_Timer = 0f; // Elapsed time since state enter.
        private bool m_Active = false; // Was the addon created.

        public AddonHandler(ActionBasicAddon prefab)
        {
            m_AddonPrefab = prefab;
        }

        public void DestroyAddon()
        {
            if (m_Addon != null)
            {
                Destroy(m_Addon.gameObject);
            }
        }

        public void Update(Animator animator)
        {
            // Example: startDelay 0.5 and ttl 2 spawn a copy just after 0.5 s, it dies about 2 s
            // later, the handler resets, and the next copy appears after another 0.5 s.
            m_Timer += Time.deltaTime;

            // If the start delay has elapsed, spawn the addon.
            if (!m_Active && m_Timer > m_AddonPrefab.startDelay)
            {
                // The BattleChar is looked up on each spawn; its transform is both the spawn point
                // and the root searched for attachTo.
                m_Addon = addBasicAddon(m_AddonPrefab, animator.GetComponentInParent<BattleChar>().gameObject.transform);
                m_Active = true;
            }

            // If the addon exists but has been destroyed, reset the handler.
            if (m_Active && m_Addon == null)
            {
                m_Timer = 0f;
                m_Active = false;
            }

        }

        /// <summary>
        /// Replacement of global version that does not flip the character.
        /// </summary>
        private ActionBasicAddon addBasicAddon(ActionBasicAddon addon, Transform targetPos)
        {
            // No delay is waited here, because the handler's timer already covers startDelay.
            Transform attachTo = null;
            if (!addon.attachTo.Equals(""))
                attachTo = findChildByName(addon.attachTo, targetPos);

            ActionBasicAddon createdAddon = (ActionBasicAddon)Instantiate(addon, targetPos.position, targetPos.rotation);
            if (attachTo != null && createdAddon != null)
            {
                createdAddon.transform.parent = attachTo;
                createdAddon.transform.localPosition = Vector3.zero;
                createdAddon.transform.localEulerAngles = Vector3.zero;
            }

            return createdAddon;
        }

        /// <summary>
        /// Returns the first depth-first match, possibly parent itself; inactive children are
        /// skipped.
        /// </summary>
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

    #endregion

    #region StateMachineBehaviour methods

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        BattleChar battleChar = animator.GetComponentInParent<BattleChar>();
        // Without a BattleChar no handlers are made, so state updates do nothing.
        if (battleChar == null)
            return;

        foreach (ActionBasicAddon addonPrefab in m_AddonPrefabs)
        {
            if (addonPrefab == null)
            {
                // Logs the controller and behaviour names so the empty slot can be found, then
                // skips it.
                Debug.LogError(animator.runtimeAnimatorController.name + "." + GetType().Name + ".OnStateEnter: Addon is null.");
                continue;
            }

            m_AddonHandlers.Add(new AddonHandler(addonPrefab));
        }

        // Stored for the parameterless OnStateUpdate, which passes it to every handler.
        m_Animator = animator;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (AddonHandler addonHandler in m_AddonHandlers)
        {
            addonHandler.DestroyAddon();
        }
        m_AddonHandlers.Clear();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        OnStateUpdate();
    }

    private void OnStateUpdate()
    {
        if (m_AddonHandlers != null)
        {
            foreach (AddonHandler addonHandler in m_AddonHandlers)
            {
                addonHandler.Update(m_Animator);
            }
        }
    }

    #endregion
}
