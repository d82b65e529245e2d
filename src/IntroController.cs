using Core;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;
using Util = Core.Util;

/// <summary>
/// Plays a character's entrance: places the character, optionally runs a cutscene, spawns timed
/// addons, then restores the saved pose and destroys itself.
/// </summary>
public class IntroController : MonoBehaviour
{
    [System.Serializable]
    public class ActionSingleAddon
    {
        public enum Timing
        {
            OnEnter,
            OnExit
        }

        public ActionBasicAddon m_AddonPrefab;
        public Vector3 m_Position = Vector3.zero;
        public Vector3 m_Rotation = Vector3.zero;
        public Timing m_Timing;
        /// <summary>
        /// Seconds after entering (OnEnter) or after exit begins (OnExit) before the addon spawns.
        /// </summary>
        public float m_Delay;

        //
        // Misc trackers
        //
        [System.NonSerialized] public bool m_Started;
    }

    private Core.SimpleTransform m_PreviousOrientation;

    /// <summary>
    /// Position the character will be placed at after animation.
    /// </summary>
    public Vector3 m_IntroPosition = Vector3.zero;

    /// <summary>
    /// Rotation for the character after the intro animation plays.
    /// </summary>
    public Vector3 m_IntroRotation = Vector3.zero;

    /// <summary>
    /// Prefab of cutscene to play.
    /// </summary>
    public CutScene2 m_CutScenePrefab;

    /// <summary>
    /// Addons spawned during the intro, timed relative to entering or exiting.
    /// </summary>
    public ActionSingleAddon[] m_Addons = new ActionSingleAddon[0];

    /// <summary>
    /// Delay before the namePlate is faded in.
    /// </summary>
    public float m_NamePlateDelay;

    /// <summary>
    /// Delay before the music starts playing.
    /// </summary>
    public float m_MusicDelay;

    /// <summary>
    /// Delay before beginning exiting after the cutscene's done.
    /// </summary>
    public float m_ExitDelay;

    /// <summary>
    /// Destroy the intro controller this much time after exiting.
    /// </summary>
    public float m_DurationAfterExit = 2f;

    /// <summary>
    /// Resets the scale of the character instead of flipping it around during the intro.
    /// </summary>
    public bool m_UnMirroredIntro = true;

    //
    // Used instead of m_AnimateTransform.localScaling to reset after intro's done.
    //
    private Vector3 m_PreviousScale = Vector3.zero;
    private Vector3 m_PreviousGlobalMoveScale = Vector3.zero;
    /// <summary>
    /// Stays -1 until exit starts; OnExit addons are skipped before then, so it is never used as a
    /// real time.
    /// </summary>
    private float m_TimeOfExit = -1f;

    private CutScene2 m_ActiveCutscene;
    private BattleChar m_BattleChar;
    private Transform m_AnimatorTransform;
    private Transform m_GlobalMove;

    /// <summary>
    /// The intro has been started and the intro animation triggered.
    /// </summary>
    private bool m_StartedIntro;

    /// <summary>
    /// The character has been placed and the cutscene started.
    /// </summary>
    private bool m_EnteredIntro;

    /// <summary>
    /// Are we starting to walk back?
    /// </summary>
    private bool m_ExitedIntro;
    private int m_EnterFramesBurned;
    private int m_ExitFramesBurned;
    private float m_Timer;

    public Vector3 m_IntroGlobalMoveScale = Vector3.one;

    public void Setup(GameObject character)
    {
        character.SetActive(true);
        m_BattleChar = character.GetComponent<BattleChar>();
        m_AnimatorTransform = m_BattleChar.GetAnimator().transform;
        m_GlobalMove = Util.FindChildIgnoreCase(m_AnimatorTransform, "globalmove01");
        if (m_GlobalMove == null)
        {
            Debug.LogError(
                $"{nameof(IntroController)}.Setup: Could not find globalmove01 transform on {m_AnimatorTransform.name}.",
                gameObject);
            // Without globalmove01 the controller disables itself, so the intro never advances.
            enabled = false;
            return;
        }

        m_PreviousOrientation = new SimpleTransform(m_AnimatorTransform);
        m_PreviousScale = m_AnimatorTransform.localScale;
        m_PreviousGlobalMoveScale = m_GlobalMove.localScale;
        // Parks the character far from the scene until the intro places it.
        m_AnimatorTransform.position = Vector3.one * 100f;
    }

    #region Start Intro

    public void StartIntro()
    {
        m_StartedIntro = true;

        m_BattleChar.TriggerAnimatorIntro();
    }

    private void EnteredIntro()
    {
        m_EnteredIntro = true;

        m_AnimatorTransform.position = m_IntroPosition;
        m_AnimatorTransform.rotation = Quaternion.Euler(m_IntroRotation);

        if (m_UnMirroredIntro)
        {
            m_AnimatorTransform.localScale = Vector3.one;
        }
        else
        {
            // Mirrored intros keep the current scale and turn the character 180 degrees instead.
            m_AnimatorTransform.rotation *= Quaternion.Euler(0f, 180f, 0f);
        }
        
        m_GlobalMove.localScale = m_IntroGlobalMoveScale;

        //
        // Setup cutscene.
        //
        if (m_CutScenePrefab != null)
        {
            m_ActiveCutscene = Instantiate(m_CutScenePrefab);
            // Intro cutscenes never fade other characters.
            m_ActiveCutscene.fadeCharactersOut = false;
            m_ActiveCutscene.charTransform = m_AnimatorTransform;
            m_ActiveCutscene.startCutScene();
        }
    }

    #endregion

    private void Update()
    {
        if (!m_StartedIntro)
        {
            return;
        }

        if (!m_EnteredIntro)
        {
            //
            // Wait a couple frames before entering the intro.
            //
            if (m_EnterFramesBurned < 2)
            {
                ++m_EnterFramesBurned;
            }
            else
            {
                EnteredIntro();
            }

            return;
        }

        m_Timer += Time.deltaTime;
        
        if (!m_ExitedIntro)
        {
            if (m_ActiveCutscene == null || m_ActiveCutscene.isDone)
            {
                // m_ExitDelay is consumed in place, so the serialized value is only valid for one
                // intro.
                m_ExitDelay -= Time.deltaTime;
                if (m_ExitDelay <= 0f)
                {
                    // One extra frame is burned after the delay expires before restoring
                    // orientation, scale and triggering the exit animation.
                    if (m_ExitFramesBurned < 1)
                    {
                        ++m_ExitFramesBurned;
                    }
                    else
                    {
                        m_PreviousOrientation.SetTransform(m_AnimatorTransform);
                        m_AnimatorTransform.localScale = m_PreviousScale;
                        m_GlobalMove.localScale = m_PreviousGlobalMoveScale;
                        m_BattleChar.TriggerAnimatorExitIntro();

                        // Exit time is measured on the same timer as OnEnter addons, which starts
                        // after placement, not at StartIntro.
                        m_TimeOfExit = m_Timer;

                        m_ExitedIntro = true;
                    }
                }
            }
        }

        foreach (ActionSingleAddon introAddon in m_Addons)
        {
            float time = 0f;
            switch (introAddon.m_Timing)
            {
                case ActionSingleAddon.Timing.OnEnter:
                    time = m_Timer;
                    break;

                case ActionSingleAddon.Timing.OnExit:
                    if (!m_ExitedIntro)
                    {
                        continue;
                    }

                    time = m_Timer - m_TimeOfExit;
                    break;
            }

            if (introAddon.m_Started || time < introAddon.m_Delay)
            {
                continue;
            }

            ActionBasicAddon addon = Instantiate(introAddon.m_AddonPrefab);
            // Offsets and rotations are in the character's local space, read when the addon
            // spawns.
            addon.transform.position = m_AnimatorTransform.position
                                       + (m_AnimatorTransform.rotation * introAddon.m_Position);
            addon.transform.rotation = m_AnimatorTransform.rotation * Quaternion.Euler(introAddon.m_Rotation);
            introAddon.m_Started = true;
        }

        // Only destroyed after exiting, so an intro whose cutscene never finishes stays alive.
        if (m_ExitedIntro && (m_Timer - m_TimeOfExit) >= m_DurationAfterExit)
        {
            Destroy(gameObject);
        }
    }
}
