using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

/// <summary>
/// This is how we do combo attacks. When a character can do a combo with another they unlock
/// an additional attack that happens against whatever target they're attacking. Prefabs hold
/// the actioncontroller, additional animations that take place during the attack (what video game
/// players would call visual effects), camera settings etc.
/// </summary>
public class AdditionalAttackOverride : ACOverride
{
    [System.Serializable]
    public class ActionSingleAddon
    {
        public ActionBasicAddon addon;
        public float delay;
    }

    //
    // This is how much delay is added to the main character's hit to simulate fake rapid hits.
    //
    private static readonly float ADDITIONAL_HIT_DELAY = Util.FramesToSeconds(5);

    private static readonly float BUFFER_TIME = Util.FramesToSeconds(5);

    public ActionController actionPrefab;

    //
    // Used when instantly turning around
    //
    private Vector3 cOrigPos;

    //
    // Addons and their delays.
    //
    public AdditionalAttackOverride.ActionSingleAddon[] addons = new AdditionalAttackOverride.ActionSingleAddon[0];

    public void Initialize()
    {
        // Guards against a second instantiation when Initialize is called both externally and from
        // Awake.
        if (actionPrefab == null || overrideActionController != null)
        {
            return;
        }

        overrideActionController = Instantiate(actionPrefab);
        // The combo action is started manually by startOverride and plays no cutscene of its own.
        overrideActionController.playCutScene = false;
        overrideActionController.autoStart = false;
    }

    private void Awake()
    {
        Initialize();
    }

    public override IEnumerator startAction(int targetIndex)
    {
        Vector3 targetPosition = ac.targetChars[targetIndex].transform.position;
        Vector3 comboCharacterPosition = character.transform.position;
        Vector3 initialCharacterPosition = ac.character.transform.position;

        //
        // Wait for the initial character to flip; if it's set to ActionIn.Backstep then the
        // estimate can be thrown off.
        //
        yield return new WaitForEndOfFrame();

        float comboActionDelay = 0f;
        float initialActionDelay = 0f;
        // With a first-hit trigger, the combo's earliest hit is lined up behind the main action's
        // last hit; otherwise its last hit is lined up behind the main action's earliest hit.
        if (overrideActionController.actionSetup.getHitTrigger == ActionController.GetHitTrigger.First)
        {
            float comboActionHitTime = EstimateHitDelay(overrideActionController, false, comboCharacterPosition,
                targetPosition);
            float initialActionHitTime = EstimateHitDelay(ac, true, initialCharacterPosition, targetPosition);
            //
            // Addition of fake delay should ensure that this attack is the one that actually kills.
            // Extra precaution.
            //
            comboActionDelay = Mathf.Max(0f, initialActionHitTime - comboActionHitTime + ADDITIONAL_HIT_DELAY);
        }
        else
        {
            float comboActionHitTime = EstimateHitDelay(overrideActionController, true, comboCharacterPosition,
                targetPosition);
            float initialActionHitTime = EstimateHitDelay(ac, false, initialCharacterPosition, targetPosition);

            comboActionDelay = Mathf.Max(0f, initialActionHitTime - comboActionHitTime + ADDITIONAL_HIT_DELAY);
        }


        // The override runs on its own so the main action is not held up by the combo delay.
        StartCoroutine(startOverride(comboActionDelay));

        yield return new WaitForEndOfFrame();

        // initialActionDelay is always 0, so this wait never runs.
        if (initialActionDelay > Util.LOWEST_PRECISION_EPSILON)
        {
            yield return new WaitForSecondsRealtime(BUFFER_TIME);
            yield return new WaitForSeconds(initialActionDelay);
        }
    }


    private void PlayComboText()
    {
        if (!playComboText)
        {
            return;
        }

        Vector3 pos = (Vector3) (Vector2.one * .5f);
        string style = "default";
        string txt = I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_FriendshipCombo.ToUpper();
        int id = character.GetInstanceID();
        // Counted each time the text shows, not each time the combo runs.
        BattleInitData.friendshipCombosDone++;
        BattleTextManager.StartScreenText(pos, style, txt, id);
    }


    private IEnumerator startOverride(float delay)
    {
        //
        // Depending on the action type, additional hit might be required otherwise they might overlap
        //
        if (delay > Util.LOWEST_PRECISION_EPSILON)
        {
            // A realtime buffer precedes the scaled delay, so the combo starts at least five real
            // frames after its estimate whenever any delay exists.
            yield return new WaitForSecondsRealtime(BUFFER_TIME);
            yield return new WaitForSeconds(delay);
        }
        
        PlayComboText();
        AudioManager.Instance.PlaySoundAndForget("ui_friendshipcombo");

        overrideCompleted = false;

        foreach (ActionSingleAddon addon in addons)
        {
            StartCoroutine(addBasicAddon(addon.addon, addon.delay, character.transform));
        }

        yield return overrideActionController.startAction();

        // Completion is signalled by the action controller being destroyed, not by startAction
        // returning.
        while (overrideActionController != null)
        {
            yield return null;
        }

        overrideCompleted = true;
    }


    private float EstimateHitDelay(ActionController actionController, bool lastHit, Vector3 characterPosition,
        Vector3 targetPosition)
    {
        float result = 0f;
        float distance = Vector3.Distance(characterPosition, targetPosition);

        // Travel time before the action: the fixed ActionIn phases, or walk distance over
        // walkSpeed; other movement types add none.
        if (actionController.actionSetup.movementType == ActionController.IntroType.ActionIn)
        {
            result += actionController.actionSetup.actionIn.startTime;
            result += actionController.actionSetup.actionIn.movementTime;
            result += actionController.actionSetup.actionIn.endTime;
        }
        else if (actionController.actionSetup.movementType == ActionController.IntroType.Walk)
        {
            // Example: 6 units at walkSpeed 3 adds 2s. A zero walkSpeed gives infinity.
            result += distance / actionController.actionSetup.walkSpeed;
        }

        result += actionController.delays.preActionDelay;
        result += actionController.delays.randomGroupHitDelay;

        if (actionController.projectileSettings.Length > 0)
        {
            float projDelay = lastHit ? 0f : float.MaxValue;
            foreach (ActionController.ActionProjectileData proj in actionController.projectileSettings)
            {
                float delay = proj.projectileDelay + distance / proj.projectileSpeed;
                // lastHit keeps the latest projectile arrival; otherwise the earliest one is kept.
                if (lastHit && delay > projDelay || !lastHit && delay < projDelay)
                {
                    projDelay = delay;
                }
            }

            result += projDelay;
        }
        else if (actionController.addons.getHitAddons.Length > 0)
        {
            float addonDelay = lastHit ? 0f : float.MaxValue;
            foreach (ActionController.ActionSingleAddon addon in actionController.addons.getHitAddons)
            {
                if (lastHit && addon.delay > addonDelay || !lastHit && addon.delay < addonDelay)
                {
                    addonDelay = addon.delay;
                }
            }

            result += addonDelay;
        }

        return result;
    }
}
