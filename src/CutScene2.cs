using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
using Util = Core.Util;

/// <summary>
/// Camera cutscene driven by animation clips played in sequence on a generated locator, optionally
/// fading out every character not listed in involvedCharacters for its duration.
/// </summary>
public class CutScene2 : MonoBehaviour
{
    [Serializable]
    public class CutSceneData
    {
        public AnimationClip clip;
        public AttachType attachTo;
        public float blendInDuration;
        public float fov;
        public bool attachAsChild;
    }

    public enum AttachType
    {
        Character,
        Target
    }

    /// <summary>
    /// Array of different clips to have the camera use. Whichever one has attachAsChild set will be used
    /// to hold the position and rotation of the prefab.
    /// </summary>
    public CutSceneData[] cutSceneData;

    /// <summary>
    /// Duration of the blend from the cutscene back into the normal gameplay camera.
    /// </summary>
    public float blendOutDuration;

    /// <summary>
    /// Amount of time after the cutscene is spawned to wait before starting.
    /// </summary>
    public float delay;

    /// <summary>
    /// Hide everybody except the involved characters by fading the renderers
    /// of all other characters.
    /// </summary>
    public bool fadeCharactersOut = true;

    /// <summary>
    /// This is the gameobject the prefab is attached to (for character-attached clips)
    /// </summary>
    [HideInInspector] public Transform charTransform;

    /// <summary>
    /// This is the gameobject the prefab is attached to (for target-attached clips)
    /// </summary>
    [HideInInspector] public Transform targetTransform;

    /// <summary>
    /// Rotation used for clips that are not attached as a child.
    /// </summary>
    [NonSerialized] public Quaternion fixedRotation = Quaternion.identity;

    [NonSerialized] public List<GameObject> involvedCharacters = new List<GameObject>();

    /// <summary>
    /// Starting colours for the fade; timings are zero here and are rebuilt from blendInDuration or
    /// blendOutDuration each time a fade starts.
    /// </summary>
    private FadeBehaviour.FadeDetails details = new FadeBehaviour.FadeDetails(new Color(0.05f, 0.1f, 0.5f, 1f),
        new Color(0.05f, 0.1f, 0.5f, 0f), 0f, 0f, 0f);

    private FadeBehaviour.FadeTarget[] fades = new FadeBehaviour.FadeTarget[0];
    [NonSerialized] public Transform cutsceneCameraLocator;
    [NonSerialized] public bool isMirrored;
    [NonSerialized] public bool isDone;

    void SetupFades()
    {
        List<FadeBehaviour.FadeTarget> targetList = new List<FadeBehaviour.FadeTarget>();

        // Only objects tagged "Character" are considered, so a BattleChar with any other tag is
        // never faded.
        foreach (BattleChar battleChar in FindObjectsOfType<BattleChar>())
        {
            GameObject character = battleChar.gameObject;
            if (character.tag != "Character")
            {
                continue;
            }

            if (involvedCharacters.Exists(x => x.GetInstanceID() == character.GetInstanceID()))
            {
                continue;
            }

            //
            // Make everyone besides the involved characters fade out
            //
            foreach (Renderer target in character.GetComponentsInChildren<Renderer>())
            {
                // Particle renderers are skipped so effects on uninvolved characters keep playing
                // unfaded.
                if (target.GetType() == typeof(ParticleSystemRenderer))
                {
                    continue;
                }

                // One fade target per material slot, so a renderer with three tinted materials
                // adds three entries.
                for (var i = 0; i < target.materials.Length; ++i)
                {
                    //
                    // Need to have a valid color tint shader and not already be completely transparent
                    //
                    if (!target.materials[i].HasProperty("_Color") ||
                        Util.Approximately(target.materials[i].color.a, 0f))
                    {
                        continue;
                    }

                    // Targets already at zero alpha were skipped above, so fading back in later
                    // cannot make an invisible material appear.
                    targetList.Add(new FadeBehaviour.FadeTarget(target, i, FadeBehaviour.DEFAULT_FADE_SHADER));
                }
            }
        }

        // Stays empty when fadeCharactersOut is false, which turns both fade passes into no-ops
        // apart from the overhead panels.
        fades = targetList.ToArray();
    }
    
    public void startCutScene()
    {
        StartCoroutine(doCutScene());
    }

    /// <summary>
    /// Dead characters are not faded.
    /// </summary>
    /// <param name="fadeTarget"></param>
    /// <returns></returns>
    private bool IsDead(FadeBehaviour.FadeTarget fadeTarget)
    {
        if (fadeTarget == null)
        {
            return false;
        }

        FadeBehaviour fadeBehaviour = fadeTarget.GetFadeBehaviour();
        if (fadeBehaviour == null)
        {
            return false;
        }
        
        BattleChar battleChar = fadeBehaviour.GetComponent<BattleChar>();
        if (battleChar == null)
        {
            Debug.LogError($"{fadeBehaviour.name}.CutScene.IsDead: FadeBehaviour does not have a battleChar script on it.");
            return false;
            
        }

        return battleChar.IsAnimatorDead();
    }

    private void FadeCharactersOut()
    {
        // With no clips there is no blend-in duration to time the fade from, so nothing is faded
        // or hidden.
        if (cutSceneData.Length <= 0)
        {
            return;
        }

        // Fade spans the first clip's blend-in split in thirds: for a 0.9s blend the timings are
        // 0.3s and 0.6s.
        details = new FadeBehaviour.FadeDetails(details,
            0f, 
            cutSceneData[0].blendInDuration / 3f,
            (cutSceneData[0].blendInDuration * 2f) / 3f);

        foreach (FadeBehaviour.FadeTarget target in fades)
        {
            if (target == null)
            {
                continue;
            }

            // Characters whose animator reports dead are left alone in both directions.
            if (IsDead(target))
            {
                continue;
            }

            target.StartFade(details);
        }

        if (BattleUIManager.Instance() != null)
        {
            BattleUIManager.Instance().hideAllOverheadPanels();
        }
    }

    private void FadeCharactersIn()
    {
        // Same thirds split as fading out, but taken from blendOutDuration; the reverse of the
        // stored details is played per target.
        details = new FadeBehaviour.FadeDetails(details, 
            0f,
            blendOutDuration / 3f,
            (blendOutDuration * 2f) / 3f);

        foreach (FadeBehaviour.FadeTarget target in fades)
        {
            if (target == null)
            {
                continue;
            }

            if (IsDead(target))
            {
                continue;
            }

            target.StartFade(target.InstantiateReverseFade(details));
        }

        if (BattleUIManager.Instance() != null)
        {
            BattleUIManager.Instance().showAllOverheadPanels();
        }
    }


    private IEnumerator doCutScene()
    {
        if (fadeCharactersOut)
        {
            // Fade targets are gathered before the delay, so characters spawned during the delay
            // are not faded.
            SetupFades();
        }

        // Then fade everyone else.
        if (delay > Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(delay);
        }

        FadeCharactersOut();

        //
        // Create a camera locator for the animation. Allows us to move the camera using an animation.
        //
        cutsceneCameraLocator = new GameObject("CutScene_Camera_Locator").transform;
        // The locator sits under the cutscene object, so moving or reparenting the cutscene
        // carries the animated camera with it.
        cutsceneCameraLocator.parent = transform;
        cutsceneCameraLocator.localEulerAngles = Vector3.zero;
        cutsceneCameraLocator.localPosition = Vector3.zero;

        Animation animation = cutsceneCameraLocator.gameObject.AddComponent<Animation>();
        animation.playAutomatically = false;
        
        CameraMovementController cmc = CameraMovementController.Instance();
        // The camera controller is handed this cutscene before any clip plays so it can read the
        // locator and isMirrored.
        cmc.SetupAnimation(this);

        //
        // Play each camera animation in turn, blending in/out of them and placing the cutscene prefab
        // into the correct location.
        //
        for (var i = 0; i < cutSceneData.Length; ++i)
        {
            Transform target = GetAttachedTransform(cutSceneData[i]);
            // Clips marked attachAsChild reparent the whole cutscene onto the target and follow
            // it; others keep fixedRotation and only take the target's position.
            if (cutSceneData[i].attachAsChild)
            {
                transform.SetParent(target, true);
                transform.localRotation = Quaternion.identity;
            }
            else
            {
                transform.rotation = fixedRotation;
            }

            transform.position = target.position;
            // Recomputed per clip because consecutive clips can attach to different transforms.
            isMirrored = IsMirrored(target);

            // Every clip is added under the same name, so each one replaces the previous before
            // playing.
            animation.AddClip(cutSceneData[i].clip, "camClip");

            animation.Play("camClip");
            // Waiting one frame lets the animation move the locator before the blend samples it.
            yield return new WaitForEndOfFrame();

            //
            // These calls just start blending, they don't wait for it to finish.
            //
            cmc.BlendFOV(cutSceneData[i].fov, cutSceneData[i].blendInDuration, true);
            cmc.BlendInToAnimation(new SimpleTransform(cmc.transform), cutSceneData[i].blendInDuration);

            // Clips run strictly one after another; the next blend-in starts only after this clip
            // stops playing.
            yield return StartCoroutine(WaitForAnimation(animation));
        }

        //
        // Finally, fade characters back in and blend back to the base fov.
        //
        FadeCharactersIn();
        cmc.BlendFOV(cmc.GetBaseFOV(), blendOutDuration, false);

        // Set last so OnDestroy can tell whether fades and FOV were already restored.
        isDone = true;
        yield break;
    }

    private bool IsMirrored(Transform target)
    {
        BattleChar battleChar = target.GetComponent<BattleChar>();
        if (battleChar != null)
        {
            // A negative z scale on the animator marks a mirrored character; a BattleChar's
            // animator is checked before the target's own Animator.
            return battleChar.GetAnimator().transform.localScale.z < 0f;
        }

        Animator animator = target.GetComponent<Animator>();
        if (animator != null)
        {
            return animator.transform.localScale.z < 0f;
        }

        Debug.LogError($"{gameObject.name}.CutScene2.IsMirrored: Target {target.name} does not have " +
                       $"an animator or battleChar.");

        return false;
    }

    private Transform GetAttachedTransform(CutSceneData csd)
    {
        switch (csd.attachTo)
        {
            case AttachType.Character:
                return charTransform;
            case AttachType.Target:
                return targetTransform;
            default:
                // Unknown attach types return null, which the caller dereferences.
                return null;
        }
    }

    /// <summary>
    /// Camera animation runs concurrently with the blending between the animation camera
    /// and the battle camera.
    /// </summary>
    /// <param name="animation"></param>
    /// <returns></returns>
    private IEnumerator WaitForAnimation(Animation animation)
    {
        do
        {
            // Yields before the first check, so at least one frame passes even if the clip stopped
            // instantly.
            yield return null;
        } while (animation.isPlaying);
    }

    private void OnDestroy()
    {
        // Destroyed mid-cutscene: restore faded characters and the base FOV that doCutScene would
        // have restored.
        if (!isDone)
        {
            FadeCharactersIn();
            CameraMovementController.Get().BlendFOV(CameraMovementController.Get().GetBaseFOV(), blendOutDuration, false);
        }
    }
}
