/*
 * Runs one battle action as a chain of coroutines. startAction checks its inputs and runs the
 * optional mask switch, override and intro addons. It then picks one of three paths: individual
 * target, group projectile or plain group. Each path moves the attacker in through
 * PerformActionIn, fires the animator action, and starts delayed hit coroutines that feed effect
 * processors and trigger hit or buff animations on targets. Afterwards the attacker goes back to
 * its starting position and rotates back. Update polls the shared flags (actionFinished, cutscene
 * and override state) and destroys the object once all three report done.
 */
using System;
using Core.Extensions;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using DG.Tweening;

//This is the script that coordinates actions based on what the user inputs in the ActionSetup script - the user can input the character doing the action and the target(s) with GameObject variables. It uses a series of coroutines to control the flow of the action as defined in the main "Start()" coroutine called "startAction()"
public class ActionController : MonoBehaviour {
	/// <summary>
	/// Every delay here is skipped when it is at or below Util.SUPER_LOW_PRECISION_EPSILON.
	/// randomGroupHitDelay is read only by doGroupAction, as the upper bound of a random per-hit
	/// offset.
	/// </summary>
	[Serializable]
	public class ActionDelays {
		public float preActionDelay = 0f;
		public float delayAfterGetHit = 0f;
        public float additionalEndOfActionDelay = 0f;
		public float randomGroupHitDelay = 0f;
	}

	[Serializable]
	public class ActionProjectileData {
		public ActionProjectile projectile;
		public float projectileDelay;
		public float projectileSpeed;
		public float projectileArc;
		public string originBone;
		public string destinationBone;
		public bool targetMidMarker;
		/// <summary>
		/// Not serialized, so it is 0 on every instance unless assigned at runtime.
		/// doIndividualProjectileAction reads it to choose each projectile's target and logs an
		/// error when it is outside targetChars.
		/// </summary>
		[NonSerialized]
		public int targetIndex;
	}

	/// <summary>
	/// Initialize changes distanceToTarget once at setup. Example: a value of 1, an attacker local
	/// z scale of 2, percentTargetRadius 0.25 and a target collider x extent of 0.8 give 1*2 +
	/// 0.25*0.8 = 2.2.
	/// </summary>
	[Serializable]
	public class ActionSetup {
		public float percentTargetRadius = 0.25f;
		public bool individualTargetActions;
		public bool multipleRandomProjectileTargets;
		public int charSkillNum;
		/// <summary>
		/// Selects how the attacker moves in (walk or jump) and back (walk or startActionOut). None
		/// leaves the attacker where it stands.
		/// </summary>
		public IntroType movementType;
		public float walkSpeed;
		public float distanceToTarget;
		public ActionMovement actionIn;
		public ActionMovement actionOut;
		/// <summary>
		/// Both timings are read by PerformActionIn and startAction only when canAttackerRotate
		/// allows rotating in. Rotating out is not gated by that flag.
		/// </summary>
		public TimingOptions attackerRotateInTiming = TimingOptions.PostMovement;
		public TimingOptions attackerRotateOutTiming = TimingOptions.PostMovement;
		public bool canAttackerRotate;
		public ActionControllerCurves attackerRotationCurves;
		public getHitTriggerType getHitTrigger;
	}
	
	/// <summary>
	/// Walk moves at walkSpeed. ActionIn moves using the actionIn and actionOut trigger timings.
	/// </summary>
	public enum IntroType {Walk, ActionIn, None}

	/// <summary>
	/// The hit triggers as overrides name them: First is the default one, the target's get-hit
	/// reaction on each hit.
	/// </summary>
	public static class GetHitTrigger {
		public const getHitTriggerType First = getHitTriggerType.getHit;
	}
	/// <summary>
	/// Used both for the cutscene (launched before or after moving in) and for when the attacker
	/// turns.
	/// </summary>
	public enum TimingOptions {PreMovement, PostMovement}
	
	[Serializable]
	public class ActionMovement{
		public string triggerName;
		public float startTime;
		public float movementTime;
		public float endTime;
	}
	
	[Serializable]
	public class ActionAddons {
        public ActionSingleAddon[] introAddons;
        public ActionSingleAddon[] getHitAddons;
        public ActionSingleAddon[] otherAddons;
		public CutScene2 cutScene;
		public TimingOptions cutSceneTiming;
		public bool cutSceneRotationFixed;
	}

	[Serializable]
	public class ActionSingleAddon {
		public ActionBasicAddon addon;
		public float delay;
	}
	
	/// <summary>
	/// When set, Start runs the whole action right after Initialize.
	/// </summary>
	public bool autoStart;
	
	public ActionSetup actionSetup;
	public ActionAddons addons;
	public ActionProjectileData[] projectileSettings;
	public ActionDelays delays;
	
	/// <summary>
	/// Indexed in step with targetChars, so when it is not null it needs an entry for every target
	/// index used.
	/// </summary>
	public List<EffectProcessor> processors;

	/// <summary>
	/// Called on every hit with the first target, in addition to the per-target processor.
	/// </summary>
	public EffectProcessor casterProcessor;

	/// <summary>
	/// When set, cutscenes are suppressed, its startAction is awaited before the main action, and
	/// the end of the action waits for it to complete.
	/// </summary>
	[NonSerialized]
	public ACOverride acOverride;
	
	[NonSerialized]
	public GameObject character;
	[NonSerialized]
	public List<GameObject> targetChars = new List<GameObject>();
	
	/// <summary>
	/// Forced to false in Initialize when PlayCutscene says no. Setting it false before the action
	/// starts also blocks the cutscene.
	/// </summary>
	[NonSerialized]
	public bool playCutScene = true;

	BattleChar battleChar;
	Vector3 startingCharPosition;
	/// <summary>
	/// Taken from the object name in Initialize. It is passed with every ActionStateHandler event.
	/// </summary>
	string actionName = string.Empty;
	bool actionFinished = false;
	bool cutsceneFinished = false;
	bool cutsceneStarted = false;
	bool overrideFinished = false;
	CutScene2 activeCutScene;
	bool isInitialized = false;

	/// <summary>
	/// Counts only hits scheduled by setGetHitTriggerWithDelay (the group path). startAction waits
	/// for it to reach zero before setting actionFinished.
	/// </summary>
	int waitingForHits = 0;
	/// <summary>
	/// Set by PerformActionIn while the attacker moves in. The action paths poll it instead of
	/// yielding on that coroutine.
	/// </summary>
	bool waitForActionIn;

	CurvedRotationAnimation characterRotation;

	public bool IsFinished() {
		return actionFinished;
	}

	/// <summary>
	/// Unity runs an IEnumerator Start as a coroutine. Without autoStart, a caller must start
	/// startAction. Its own Initialize call does nothing the second time because of the
	/// isInitialized guard.
	/// </summary>
	public IEnumerator Start() {
		Initialize();
		if (autoStart) {
          yield return startAction();
          yield return new WaitForSeconds(0.3f);
		}
	}

    /// <summary>
    /// Returns false when an override is present, or during a raid event when the attacker is not a
    /// boss. In every other case it returns true.
    /// </summary>
    private bool PlayCutscene()
    {
        // Do not play a AC cutscene if an AC override is used.
	    if (acOverride != null)
	    {
	        return false;
	    }

	    if (BattleInitData.isRaidEvent)
	    {
	        var battleCharacter = character.GetComponent<BattleCharacter>();
            if (battleCharacter != null && !battleCharacter.character.isBoss)
            {
	            return false;
	        }
	    }

	    return true;
    }

	public IEnumerator startAction() {
		// If target chars is null, or the character is null. No action is performed in these cases and the action is destroyed.
		if (character == null || targetChars == null || targetChars.Count == 0) {
			Destroy(gameObject);
			if (acOverride != null) {
				Destroy(acOverride.gameObject);
			}
			yield break;
		}
		
		// Action coroutines.
		Initialize();

		// The mask switch runs to completion before ActionStateHandler hears that the action is
		// starting.
		ShardOfWhispersMaskSwitcher maskSwitcher = gameObject.GetComponent<ShardOfWhispersMaskSwitcher>();
		if (maskSwitcher != null)
		{
			yield return maskSwitcher.PerformMaskSwitch(this);
		}
		
		ActionStateHandler.StartingAction(character, targetChars);
		if (delays.preActionDelay > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delays.preActionDelay);
		}

		// Only the first target is reported for the start event.
		ActionStateHandler.ActionEvent(character, targetChars[0], actionName, ActionStateHandler.ActionEvents.StartActionEvent);
		if (acOverride != null) {
			// The override's action runs in full before any cutscene, addon or movement of this
			// controller.
			yield return acOverride.startAction(0);
		}
		
		// PreMovement cutscenes start here, before moving in. PostMovement ones are launched
		// inside each path after PerformActionIn.
		if (addons.cutSceneTiming == TimingOptions.PreMovement) {
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		
		// Basic Addons
        foreach (ActionSingleAddon addon in addons.introAddons){
          // Intro addons are placed on the attacker regardless of their castOn setting. Each waits
          // for its entry delay plus its startDelay.
          StartCoroutine(addBasicAddon(addon.addon, addon.delay, character.transform));
        }

		// individualTargetActions takes priority. Otherwise any projectile settings select the
		// group projectile path, and none selects the plain group path.
		if (actionSetup.individualTargetActions) {
			yield return doIndividualActions();
		} else if (projectileSettings.Length > 0) {
			yield return doGroupProjectileAction();
		} else {
			yield return doGroupAction();
		}
		
		// With PreMovement the attacker turns back while walking or jumping back. With
		// PostMovement it turns after arriving.
		if (actionSetup.attackerRotateOutTiming == TimingOptions.PreMovement) {
			rotateToOriginalPositions();
		}
		// Both return moves use startingCharPosition, captured in Initialize, as the destination.
		if (actionSetup.movementType == IntroType.Walk) {
			yield return walk(startingCharPosition);
		} else if (actionSetup.movementType == IntroType.ActionIn) {
			yield return startActionOut(startingCharPosition);
		}
		
		if (actionSetup.attackerRotateOutTiming == TimingOptions.PostMovement) {
			rotateToOriginalPositions();
		}

		yield return waitForRotation();

		// Wait specifically for the ActionController override to finish its action. It will be the last action the ActionController does.
		while (acOverride != null && !acOverride.isOverrideCompleted()) {
			yield return null;
		}

		// Waited after the override completes, so it extends the action past every other step
		// except the hit wait below.
		if (delays.additionalEndOfActionDelay > Util.SUPER_LOW_PRECISION_EPSILON)
			yield return new WaitForSeconds(delays.additionalEndOfActionDelay);

        // Group hits are scheduled with random offsets beyond the time doGroupAction waits, so
        // this loop keeps actionFinished false until every delayed hit has landed.
        while (waitingForHits > 0) {
			yield return null;
		}
		actionFinished = true;
	}

	/// <summary>
	/// cutsceneStarted is set before the early return. Every action path calls this at one of the
	/// two timings, so Update can mark the cutscene finished even when no prefab is given. The
	/// activeCutScene check allows only one cutscene per action. Override targets are added only if
	/// not already listed.
	/// </summary>
	public void launchCutScene(CutScene2 cutscenePrefab, bool cutSceneRotationFixed) {
		cutsceneStarted = true;
		if (cutscenePrefab == null || activeCutScene != null || !playCutScene) {
			return;
		}
		activeCutScene = Instantiate(cutscenePrefab) as CutScene2;
		activeCutScene.involvedCharacters.Add(character);
		activeCutScene.involvedCharacters.AddRange(targetChars);
		if (acOverride != null) {
			activeCutScene.involvedCharacters.Add(acOverride.character);
			for(int i = 0; i < acOverride.targetChars.Count; i++) {
				if (!activeCutScene.involvedCharacters.Contains(acOverride.targetChars[i]))
					activeCutScene.involvedCharacters.Add(acOverride.targetChars[i]);
			}
		}
		activeCutScene.charTransform = character.transform;
		
		activeCutScene.targetTransform = targetChars[0].transform;
		// Measured from the starting position, not the current one, so the facing is the same
		// whether launched before or after moving in.
		Vector3 lookAtVector = targetChars[0].transform.position - startingCharPosition; 

		// A zero vector means the first target stands on the starting point, where LookRotation
		// has no direction to use. The rotation helper's origin rotation is used in that case.
		if (cutSceneRotationFixed || Util.VectorEquals(lookAtVector, Vector3.zero)) {
			activeCutScene.fixedRotation = (characterRotation != null) ? characterRotation.GetOriginRotation() : character.transform.rotation;
		} else {
			activeCutScene.fixedRotation = Quaternion.LookRotation(lookAtVector.normalized);
		}
		activeCutScene.startCutScene();
	}
	
	/// <summary>
	/// Runs once, through the isInitialized guard. It needs character and at least one target. A
	/// name must split on '_' into exactly two parts, e.g. "AC_Slash(Clone)" gives "Slash".
	/// Otherwise an error is logged and actionName stays empty.
	/// </summary>
	void Initialize() {
		if (isInitialized)
			return;

		isInitialized = true;
		
		string[] actionParts = name.Split('_');
		if (actionParts.Length == 2) {
			actionName = actionParts[1];
			actionName = actionName.Replace("(Clone)", string.Empty);
			actionName = actionName.Trim();
		} else {
			Debug.LogError(name + "." + GetType().Name + ".Start(): ActionController name is not valid.");
		}
		
		// Don't play the cutscene if set.
		if (!PlayCutscene()) {
			playCutScene = false;
		}


		battleChar = character.GetComponent<BattleChar>();
		
		// The scale is applied before the collider radius is added, so only the configured
		// distance grows with the attacker's size.
		actionSetup.distanceToTarget *= character.transform.localScale.z;
		
		// If the collider is not a box, eg: is a sphere, use the x extent.
		Collider coll = targetChars[0].GetComponent<Collider>();
		if (coll != null) {
			// Example: a target collider with x extent 0.8 and the default percentTargetRadius of
			// 0.25 adds 0.2 to the approach distance.
			actionSetup.distanceToTarget += actionSetup.percentTargetRadius * coll.bounds.extents.x;
		}

		// Captured once. It is the return destination and the point approach positions are pulled
		// toward.
		startingCharPosition = character.transform.position;

		characterRotation = new CurvedRotationAnimation(character.transform, actionSetup.attackerRotationCurves);
	}
	
	/// <summary>
	/// Advances the attacker's rotation every frame, even without a BattleChar. Cleanup needs three
	/// flags: actionFinished from startAction, cutsceneFinished, and overrideFinished. It then
	/// resets the animator action number, reports the end and destroys this object and any
	/// override.
	/// </summary>
	void Update() {
		if (characterRotation != null && characterRotation.IsAnimating()) {
			characterRotation.UpdateAnimation();
		}

		// No battlechar? No actions. Possibly because it was a cutscene.
		if (battleChar == null) {
			return;
		}

		if (cutsceneStarted && !cutsceneFinished) {
			if (activeCutScene == null || activeCutScene.isDone) {
				// The cutscene counts as finished only once the camera has also stopped animating.
				if (!CameraMovementController.Get().IsInAnimation())
					cutsceneFinished = true;
			}
		}

		if (!overrideFinished) {
			if (acOverride == null || acOverride.isOverrideCompleted())
				overrideFinished = true;
		}

		if (actionFinished && cutsceneFinished && overrideFinished) {
			if (waitingForHits > 0) {
				Debug.LogError(string.Format("{0}.ActionController.Update: Delay on {1} hit(s) is set such that the action ends before the all hits are delivered. Increase duration of action or reduce hit delay.", name, waitingForHits));
			}

			battleChar.SetAnimatorActionNum(0);
			ActionStateHandler.EndingAction(character);
			Destroy(gameObject);
			if (acOverride != null) {
				Destroy(acOverride.gameObject);
			}
		}
	}

	/// <summary>
	/// Sets waitForActionIn before its first yield. Callers that start this with StartCoroutine
	/// therefore see true in the same frame and poll until movement ends. Rotation is skipped when
	/// the attacker already stands on actionPosition.
	/// </summary>
	IEnumerator PerformActionIn(Vector3 actionPosition) {
		waitForActionIn = true;
		if (actionSetup.canAttackerRotate && actionSetup.attackerRotateInTiming == TimingOptions.PreMovement && !character.transform.position.VectorEquals(actionPosition)) {
			rotateToLookAtOpponent(character, actionPosition);
        }
		if (actionSetup.movementType == IntroType.Walk) {
			yield return walk(actionPosition);
		} else if (actionSetup.movementType == IntroType.ActionIn) {
			yield return jump(actionPosition);
		}
	
		if (actionSetup.canAttackerRotate && actionSetup.attackerRotateInTiming == TimingOptions.PostMovement && !character.transform.position.VectorEquals(actionPosition)) {
			rotateToLookAtOpponent(character, actionPosition);
		}	
		waitForActionIn = false;
	}

	/// <summary>
	/// Each getHitAddons entry becomes one hit on targetChars[i] at its delay. The last entry in
	/// array order is marked final, not the latest one in time. Example: delays 0.2, 0.5 and 0.4
	/// mark the 0.4 hit final, and the wait is 0.5 s followed by delayAfterGetHit.
	/// </summary>
	IEnumerator doIndividualAction(int i) {
        Vector3 actionPosition = getActionPosition(targetChars[i]);
        StartCoroutine(PerformActionIn(actionPosition));
		while (waitForActionIn) {
			yield return 0;
		}
		
		// Cut scene, plays extra animations and effects for the attack.
		if (addons.cutSceneTiming == TimingOptions.PostMovement) {
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}
		
		if (addons.otherAddons != null) {
			foreach (ActionSingleAddon addon in addons.otherAddons) {
				playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChars[i] });
			}
		}

		// The skill number is set before the trigger so the animator picks the right action when
		// the trigger fires.
		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();

		foreach (var addon in addons.getHitAddons) {
			playSingleAddon(addon.addon, addon.delay, new List<GameObject>{ targetChars[i] } );
		}

        EffectProcessor processor = null;
		if (processors != null) {
			// Uses the same index as targetChars.
			processor = processors[i];
		}

		float totalAddonWait = 0f;
		for (int b = 0; b < addons.getHitAddons.Length; b++) {
			StartCoroutine(handleAddonHitAddons(addons.getHitAddons[b], b+1 >= addons.getHitAddons.Length, targetChars[i], processor));

			if (addons.getHitAddons[b].delay > totalAddonWait) {
				totalAddonWait = addons.getHitAddons[b].delay;
			}
		}

		if (totalAddonWait > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(totalAddonWait);
		}
		
		// Wait for delayAfterGetHit.
		if (delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delays.delayAfterGetHit);
		}
	}

	/// <summary>
	/// Approaches the first target only. Projectile i is paired with getHitAddons[i] and aimed at
	/// targetChars[targetIndex]. createProjectile writes the flight-adjusted delay into
	/// getHitAddons[i] before its first yield. The visuals and the hit coroutine started right
	/// after it in the same frame therefore already use the projectile's arrival time.
	/// </summary>
	IEnumerator doIndividualProjectileAction() {
        Vector3 actionPosition = getActionPosition(targetChars[0]);
        StartCoroutine(PerformActionIn(actionPosition));
		while (waitForActionIn) {
			yield return 0;
		}
		
		// Cut scene, plays extra animations and effects for the attack.
		if (addons.cutSceneTiming == TimingOptions.PostMovement) {
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		for (int i = 0; i < targetChars.Count; i++) {
			if (addons.otherAddons != null) {
				foreach (ActionSingleAddon addon in addons.otherAddons) {
					playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChars[i] });
				}
			}
		}

		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();

		
		float totalAddonWait = 0f;
		
		for (int i = 0; i < projectileSettings.Length; i++) {
			if (projectileSettings[i].targetIndex >= targetChars.Count) {
				Debug.LogError("ActionController.doIndividualProjectileAction: Projectile target index out of range on action controller \"" +  name + "\".");
			} else if (i >= addons.getHitAddons.Length) {
				Debug.LogError("ActionController.doIndividualProjectileAction: Action controller \"" +  name + "\" has more projectiles than hits.");
			} else {
				StartCoroutine(createProjectile(targetChars[projectileSettings[i].targetIndex], addons.getHitAddons[i], 0f, i));

				foreach (ActionSingleAddon addon in addons.getHitAddons) {
					// For every valid projectile, all getHitAddons visuals are played on that
					// projectile's target.
					playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChars[projectileSettings[i].targetIndex] });
				}

				EffectProcessor processor = null;
				if (processors != null) {
					processor = processors[projectileSettings[i].targetIndex];
				}

				// A hit is final for its target only if no later projectile aims at the same
				// index. Example: targetIndex values 0, 1 and 0 make projectile 0 non-final and
				// projectiles 1 and 2 final.
				bool finalHitForTarget = true;
				for (int j = i + 1; j < projectileSettings.Length; j++) {
					if (projectileSettings[j].targetIndex == projectileSettings[i].targetIndex) {
						finalHitForTarget = false;
						break;
					}
				}

				StartCoroutine(handleAddonHitAddons(addons.getHitAddons[i], finalHitForTarget, targetChars[projectileSettings[i].targetIndex], processor));
				totalAddonWait = Mathf.Max(totalAddonWait, addons.getHitAddons[i].delay);
			}

		}

		if (totalAddonWait > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(totalAddonWait);
		}

		// Wait for delayAfterGetHit.
		if (delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delays.delayAfterGetHit);
        }
	}
	
	/// <summary>
	/// Without projectiles only the first target is acted on.
	/// </summary>
	IEnumerator doIndividualActions() {
		if (projectileSettings != null && projectileSettings.Length > 0) {
			yield return doIndividualProjectileAction();
		} else {
			yield return doIndividualAction(0);
		}
	}
    
    /// <summary>
    /// Waits the entry's delay (already overwritten with flight time when a projectile is paired),
    /// raises the hit event, then feeds the caster processor and the per-target processor before
    /// playing the reaction. This path does not touch waitingForHits, so startAction does not wait
    /// for these hits.
    /// </summary>
    IEnumerator handleAddonHitAddons(ActionSingleAddon actionSingle, bool finalActionHit, GameObject targetChar, EffectProcessor processor) {
		if (actionSingle.delay > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(actionSingle.delay);
		}

		ActionStateHandler.ActionEvent(character, targetChar, actionName, ActionStateHandler.ActionEvents.HitEvent);

		bool finalSequenceHit = finalActionHit;
		// When the override also targets this character and that character is on the opposing team
		// to the override's attacker, the hit ends the sequence only if the override has already
		// completed.
		if (acOverride != null  && acOverride.HasTarget(targetChar) && targetChar.GetComponent<BattleCharacter>() != null &&
		                            targetChar.GetComponent<BattleCharacter>().isHeroTeam != acOverride.character.GetComponent<BattleCharacter>().isHeroTeam) {
			finalSequenceHit = finalSequenceHit && acOverride.isOverrideCompleted();
		}

		if (casterProcessor != null && targetChars.Count > 0) {
			casterProcessor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChars[0].GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
		}
		if (processor != null) {
			processor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChar.GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
		}
		
		BattleChar targetBattleChar = targetChar.GetComponent<BattleChar>();
		DeliverHit(targetBattleChar);
	}

	/// <summary>
	/// getHit plays the hit reaction. getBuff plays the buff reaction on every target except the
	/// attacker itself. Any other trigger type plays nothing.
	/// </summary>
	void DeliverHit(BattleChar targetBattleChar)
	{
		if (actionSetup.getHitTrigger == getHitTriggerType.getHit) {
            targetBattleChar.TriggerAnimatorHit();
        } else if (actionSetup.getHitTrigger == getHitTriggerType.getBuff && targetBattleChar.GetInstanceID() != battleChar.GetInstanceID()) {
            targetBattleChar.TriggerAnimatorBuff();
        }
	}

	IEnumerator doGroupProjectileAction() {
        // Example: targets at (0,0,0) and (4,0,0), a start of (2,0,-10) and a distance of 2 give
        // an average of (2,0,0), moved 2 units toward the start to reach (2,0,-2).
        Vector3 actionPosition = Vector3.MoveTowards(getAverageActionPosition(), startingCharPosition, actionSetup.distanceToTarget);
        StartCoroutine(PerformActionIn(actionPosition));
		while (waitForActionIn) {
			yield return 0;
		}
		
		// Cut scene, plays extra animations and effects for the attack.
		if (addons.cutSceneTiming == TimingOptions.PostMovement) {
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		for (int i = 0; i < targetChars.Count; i++) {
			if (addons.otherAddons != null) {
				foreach (ActionSingleAddon addon in addons.otherAddons) {
					playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChars[i] });
				}
			}
		}

		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();

		float totalAddonWait = 0f;
		for (int i = 0; i < targetChars.Count; i++) {

			for (int j = 0; j < projectileSettings.Length; j++) {
				// Every target receives every projectile. Projectile j reads getHitAddons[j], so
				// that array needs at least as many entries as projectileSettings.
				StartCoroutine(createProjectile(targetChars[i], addons.getHitAddons[j], 0f, j));
			}

			foreach (ActionSingleAddon addon in addons.getHitAddons) {
				playSingleAddon(addon.addon, addon.delay, new List<GameObject> { targetChars[i] });
			}

			EffectProcessor processor = null;
			if (processors != null) {
				processor = processors[i];
			}

			float innerTotalAddonWait = 0f;
			for (int j = 0; j < addons.getHitAddons.Length; j++) {
				// getHitAddons entries are shared by all targets. Each target's createProjectile
				// calls overwrite their delays first, and handleAddonHitAddons reads the delay
				// before its first yield, so each hit uses its own target's flight time.
				StartCoroutine(handleAddonHitAddons(addons.getHitAddons[j], j == addons.getHitAddons.Length-1, targetChars[i], processor));
				innerTotalAddonWait = Mathf.Max(innerTotalAddonWait, addons.getHitAddons[j].delay);
			}
			totalAddonWait = Mathf.Max(totalAddonWait, innerTotalAddonWait);
		}

		if (totalAddonWait > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(totalAddonWait);
		}

		// Wait for delayAfterGetHit.
		if (delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delays.delayAfterGetHit);
		}
    }
	
	/// <summary>
	/// Each hit is routed through setGetHitTriggerWithDelay, which counts it in waitingForHits. The
	/// wait at the end covers only the largest random offset plus delayAfterGetHit. startAction's
	/// hit counter covers the rest of the addon delays.
	/// </summary>
	IEnumerator doGroupAction() {
        Vector3 actionPosition = Vector3.MoveTowards(getAverageActionPosition(), startingCharPosition, actionSetup.distanceToTarget);
        StartCoroutine(PerformActionIn(actionPosition));
		while (waitForActionIn) {
			yield return 0;
		}
		
		// Cut scene, plays extra animations and effects for the attack.
		if (addons.cutSceneTiming == TimingOptions.PostMovement) {
			launchCutScene(addons.cutScene, addons.cutSceneRotationFixed);
		}

		battleChar.SetAnimatorActionNum(actionSetup.charSkillNum);
		battleChar.TriggerAnimatorAction();

		
		float maxDelay = 0;
		List<int> hitAlready = new List<int>(targetChars.Count);
		for (int i = 0; i < targetChars.Count; i++) {
			GameObject target = targetChars[i];
			EffectProcessor processor = null;
			if (processors != null) {
				processor = processors[i];
			}

			BattleChar targetBattleChar = target.GetComponent<BattleChar>();
			
			foreach (var addon in addons.getHitAddons) {
				playSingleAddon(addon.addon, addon.delay, new List<GameObject>{ target } );
			}
			foreach (var addon in addons.otherAddons) {
				playSingleAddon(addon.addon, addon.delay, new List<GameObject> { target } );
			}

			for (int j = 0; j < addons.getHitAddons.Length; j++) {
				// Example: randomGroupHitDelay 0.3 and an entry delay of 0.5 land the hit between
				// 0.5 and 0.8 s.
				float randomDelay = UnityEngine.Random.Range(0f, delays.randomGroupHitDelay);
				float totalActionDelay = randomDelay;

				if (totalActionDelay > maxDelay) {
					maxDelay = totalActionDelay;
				}

				float totalDelay = totalActionDelay + addons.getHitAddons[j].delay;
				int lastIndexOfTarget = targetChars.LastIndexOf(target);
				// A target listed twice gets its final hit only at its last position. Example: for
				// the list A, B, A, index 0 is not final for A and index 2 is.
				bool finalHitInSequence = j == addons.getHitAddons.Length-1 && lastIndexOfTarget == i;
				StartCoroutine(setGetHitTriggerWithDelay(targetBattleChar, totalDelay, target, processor, finalHitInSequence));
			}
			hitAlready.Add(target.GetInstanceID());
		}
		
		if (maxDelay + delays.delayAfterGetHit > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds((maxDelay + delays.delayAfterGetHit));
		}
	}
	
	void playAddons(ActionBasicAddon[] addons, float[] delays, List<GameObject> targets) {
		for (int i = 0; i < addons.Length ; i++) {
			ActionBasicAddon addon = addons[i];

			float addonDelay = addons[i].startDelay;
			playSingleAddon(addon, addonDelay, targets);
		}
	}

	/// <summary>
	/// A null addon is ignored. Target-cast addons get one instance per listed target; any other
	/// castOn gets one instance on the attacker.
	/// </summary>
	void playSingleAddon(ActionBasicAddon addon, float delay, List<GameObject> targets) {
		if (addon == null) {
			return;
		}
		if (addon.castOn == ActionBasicAddon.CastOn.Target) {
			foreach (var target in targets) {
				StartCoroutine(addBasicAddon(addon, delay, target.transform));
			}
		} else {
		  	StartCoroutine(addBasicAddon(addon, delay, character.transform));
		}
	}
	
	/// <summary>
	/// The attach point is found before waiting, by name among the target's active descendants. The
	/// wait is the given delay plus the addon's startDelay. A found attach point re-parents the
	/// instance and zeroes its local pose.
	/// </summary>
	IEnumerator addBasicAddon(ActionBasicAddon addon, float getHitDelay, Transform target) {
		if (addon == null) {
			yield break;
		}

		Transform attachTo = null;
		if (!addon.attachTo.Equals(string.Empty)) {
			attachTo = findChildByName(addon.attachTo, target);
		}

		float delay = getHitDelay + addon.startDelay;
		if (delay > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delay);
		}
		
		ActionBasicAddon createdAddon = Instantiate(addon, target.position, target.rotation) as ActionBasicAddon;
		if (attachTo != null && createdAddon != null) {
			createdAddon.transform.parent = attachTo;
			createdAddon.transform.localPosition = Vector3.zero;
			createdAddon.transform.localEulerAngles = Vector3.zero;
		}
		
		BattleChar targetBattleChar = target.GetComponent<BattleChar>();
		// For a flipped target, the flip adds 180 degrees of yaw and negates the z scale.
		if (targetBattleChar.wasCharFlipped() && createdAddon.flipIfCharFlipped) {
			createdAddon.transform.localEulerAngles = new Vector3(createdAddon.transform.localEulerAngles.x,createdAddon.transform.localEulerAngles.y + 180,createdAddon.transform.localEulerAngles.z);
			createdAddon.transform.localScale = new Vector3(createdAddon.transform.localScale.x,createdAddon.transform.localScale.y,createdAddon.transform.localScale.z*-1);
		}
	}

	/// <summary>
	/// GetComponentsInChildren includes the parent itself and skips inactive objects. The first
	/// match in that order wins.
	/// </summary>
	Transform findChildByName(string name, Transform parent) {
		foreach (Transform child in parent.GetComponentsInChildren<Transform>()) {
			if (child.name.Equals(name)) {
				return child;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns without effect for a null addon, an index past projectileSettings or a missing
	/// projectile prefab. In those cases the addon's delay is left unchanged.
	/// </summary>
	public IEnumerator createProjectile(GameObject target, ActionSingleAddon addon, float additionalDelay = 0f, int projectileIndex = 0) {
		if (addon == null) {
			yield break;
		}

		if (projectileIndex >= projectileSettings.Length) {
			yield break;
		}

		if (projectileSettings[projectileIndex].projectile == null) {
			yield break;
		}

        Vector3 targetPos;
		// The destination bone is looked up with Transform.Find, so it must be a child name or a
		// path from the target. Otherwise the mid marker is used, then the target's root.
		if (projectileSettings[projectileIndex].destinationBone != null && projectileSettings[projectileIndex].destinationBone != string.Empty && target.transform.Find(projectileSettings[projectileIndex].destinationBone) != null) {
			var targetTransform = target.transform.Find(projectileSettings[projectileIndex].destinationBone);
			if (targetTransform != null)
				targetPos = targetTransform.position;
			else {
				Debug.LogError(string.Format("{0}.ActionController.createProjectile: Could not find a bone named {1}.", gameObject.name, projectileSettings[projectileIndex].originBone));
				targetPos = target.transform.position;
			}
        } else if (projectileSettings[projectileIndex].targetMidMarker) {
			BattleChar targetBattleChar = target.GetComponent<BattleChar>();
			targetPos = targetBattleChar.midMarker.position;
        } else {
        	targetPos = target.transform.position; 
        }

        // Example: 6 units at speed 12 give 0.5 s of flight. With projectileDelay 0.2, the paired
        // hit's delay becomes 0.7. The distance is measured from the attacker's root even when an
        // origin bone is set.
        float distance = Vector3.Distance(character.transform.position, targetPos);
        float projTime = distance/projectileSettings[projectileIndex].projectileSpeed;
        // Written before the first yield so callers starting hit coroutines in the same frame read
        // the arrival time.
        addon.delay = projectileSettings[projectileIndex].projectileDelay + additionalDelay + projTime;

		if ((projectileSettings[projectileIndex].projectileDelay+additionalDelay) > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(projectileSettings[projectileIndex].projectileDelay+additionalDelay);
		}

		// The start point is resolved after the launch delay, so it follows the origin bone's pose
		// at firing time.
		Vector3 startPos;

		if (projectileSettings[projectileIndex].originBone.Equals(string.Empty)) {
			startPos = character.transform.position;
		} else {
			Transform createBoneTransform = Util.FindInTransformChildren(character.transform, projectileSettings[projectileIndex].originBone);
			if (createBoneTransform != null) {
				startPos = createBoneTransform.position;
			} else {
				Debug.LogError(string.Format("{0}.ActionController.createProjectile: Could not find a bone named {1}.", gameObject.name, projectileSettings[projectileIndex].originBone));
				startPos = character.transform.position;
			}
		}

		ActionProjectile ap = Instantiate(projectileSettings[projectileIndex].projectile) as ActionProjectile;
		// The projectile is given the same flight time as the hit delay, so its impact lines up
		// with the hit.
		ap.setup(startPos, targetPos, projectileSettings[projectileIndex].projectileArc, projTime);
		
		ActionStateHandler.ActionEvent(character, target, actionName, ActionStateHandler.ActionEvents.ProjectileEvent);

		if (projTime > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(projTime);
		}
		if (ap == null) {
			Destroy(ap.gameObject);
		} else {
			ap.impact();
		}
	}

	/// <summary>
	/// waitingForHits rises before the first yield, so startAction's wait already counts this hit
	/// once StartCoroutine returns. It falls before the hit is processed. The event, processor and
	/// reaction steps match handleAddonHitAddons.
	/// </summary>
	IEnumerator setGetHitTriggerWithDelay(BattleChar targetBattleChar, float delay, GameObject targetChar, EffectProcessor processor, bool finalActionHit) {
		waitingForHits++;

		if (delay > Util.SUPER_LOW_PRECISION_EPSILON) {
			yield return new WaitForSeconds(delay);
		}
		waitingForHits--;
		ActionStateHandler.ActionEvent(character, targetChar, actionName, ActionStateHandler.ActionEvents.HitEvent);

		bool finalSequenceHit = finalActionHit;
		if (acOverride != null && acOverride.HasTarget(targetChar) && targetChar.GetComponent<BattleCharacter>() != null &&
		                             targetChar.GetComponent<BattleCharacter>().isHeroTeam != acOverride.character.GetComponent<BattleCharacter>().isHeroTeam) {
			finalSequenceHit = finalSequenceHit && acOverride.isOverrideCompleted();
		}

		if (casterProcessor != null && targetChars.Count > 0) {
			casterProcessor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChars[0].GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
		}
		if (processor != null) {
			processor.processActionQueue(character.GetComponent<BattleCharacter>(), targetChar.GetComponent<BattleCharacter>(), finalActionHit, finalSequenceHit);
		}
		
		DeliverHit(targetBattleChar);
	}

	IEnumerator startActionOut(Vector3 targetPosition) {
		// The action number is cleared before the out trigger fires.
		battleChar.SetAnimatorActionNum(0);
		battleChar.SetAnimatorTriggerByName(actionSetup.actionOut.triggerName);
		
		yield return new WaitForSeconds(actionSetup.actionOut.startTime);
		
		character.transform.DOMove(targetPosition, actionSetup.actionOut.movementTime).SetEase(Ease.Linear);

		yield return new WaitForSeconds(actionSetup.actionOut.movementTime + actionSetup.actionOut.endTime);
	}
	
	/// <summary>
	/// Like startActionOut but with the actionIn timings, and the animator action number is left
	/// untouched.
	/// </summary>
	IEnumerator jump(Vector3 targetPosition) {
		battleChar.SetAnimatorTriggerByName(actionSetup.actionIn.triggerName);
		
		yield return new WaitForSeconds(actionSetup.actionIn.startTime);
		
		character.transform.DOMove(targetPosition, actionSetup.actionIn.movementTime).SetEase(Ease.Linear);
		
		yield return new WaitForSeconds(actionSetup.actionIn.movementTime + actionSetup.actionIn.endTime);
	}
	
	IEnumerator walk(Vector3 targetPosition) {
		// Moves of 0.1 units or less are skipped. Example: 3 units at walkSpeed 6 take 0.5 s,
		// while the attacker turns toward the target over 0.25 s around the Y axis only.
		float distanceToMove = Vector3.Distance(character.transform.position, targetPosition);
		if (distanceToMove <= 0.1f) {
			yield break;
		}

		float timeToWalk = distanceToMove/actionSetup.walkSpeed;
		character.transform.DOLookAt(targetPosition, 0.25f, AxisConstraint.Y);
		character.transform.DOMove(targetPosition, timeToWalk).SetEase(Ease.Linear);
		battleChar.SetAnimatorTriggerByName("startWalk");
		yield return new WaitForSeconds(timeToWalk);
		battleChar.SetAnimatorTriggerByName("stopWalk");
		
		// Set position to targetPosition at end of walk just to make sure.
		character.transform.position = targetPosition;
	}

	/// <summary>
	/// Directions with a near-zero squared length are ignored, since LookRotation needs a
	/// direction.
	/// </summary>
	void rotateToLookAtOpponent(GameObject c1, Vector3 lookAtPos) {
		Vector3 dir = lookAtPos - c1.transform.position;
		if (dir.sqrMagnitude < Util.SUPER_LOW_PRECISION_EPSILON) {
			return;
		}
		characterRotation.StartAnimationTo(Quaternion.LookRotation(dir.normalized, Vector3.up));
	}
	
	/// <summary>
	/// The same rotation helper is polled by waitForRotation and Update.
	/// </summary>
	void rotateToOriginalPositions() {
		characterRotation.StartAnimationFrom();
	}

	IEnumerator waitForRotation() {
		while(characterRotation != null && characterRotation.IsAnimating()) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Pulls the target's position toward the start by distanceToTarget. MoveTowards stops at the
	/// start. Example: a target at (0,0,0), a start at (0,0,-5) and a distance of 2.2 give
	/// (0,0,-2.2). Any distance of 5 or more returns the start itself.
	/// </summary>
	Vector3 getActionPosition(GameObject targetChar) {
		return Vector3.MoveTowards(targetChar.transform.position, startingCharPosition, actionSetup.distanceToTarget);
	}

	/// <summary>
	/// startAction exits on an empty target list before any caller reaches this division.
	/// </summary>
	Vector3 getAverageActionPosition() {
		Vector3 avgPos = Vector3.zero;
		foreach (var targetChar in targetChars) {
			avgPos += targetChar.transform.position;
		}
		avgPos /= targetChars.Count;
		return avgPos;
	}
}
