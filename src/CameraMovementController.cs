/*
 * Singleton component that drives the main camera by reparenting it under two child joints of its
 * own object and layering effects on them. A transition and a punch move the root, a look-at
 * rotates the middle joint, a cutscene animation moves the root again, a shake offsets the
 * innermost joint and an FOV blend rewrites the projection. Each effect is a nested class with its
 * own timer; Update advances the timers, then UpdateOrientation samples the effects in that fixed
 * order, so later ones override earlier ones on the root. Starting an effect calls
 * UpdateOrientation at once so it shows the same frame. Effects rewrite each other's return poses
 * so the camera ends where the latest move left it.
 */
using System;
using UnityEngine;
using Core;

public class CameraMovementController : MonoBehaviour
{
    public delegate void Initialized(CameraMovementController cameraMovementController);
    /// <summary>
    /// Raised at the end of Initialize, once the joints exist and the main camera has been
    /// reparented under them.
    /// </summary>
    public static event Initialized onInitialized;

    private static CameraMovementController s_Singleton;

    public static readonly float REFERENCE_ASPECT = 16.0f / 9.0f; // NOTE: AssetScopes are validated against 16:9 aspect
    public static readonly float DEFAULT_FOV = 18.87396f; // NOTE: Match this FOV setting into Camera in both main menu and gameScene
    public static CameraMovementController Instance()
    {
        // Lazily creates the controller; Create returns null outside play mode, so this can return
        // null in the editor.
        return s_Singleton == null ? Create() : s_Singleton;
    }

    public static CameraMovementController Get()
    {
        // Unlike Instance, this does not create a controller and returns null when none exists.
        return s_Singleton;
    }

    public static CameraMovementController Create()
    {
        if (s_Singleton != null || !Application.isPlaying)
        {
            return null;
        }

        // AddComponent runs Awake immediately, which registers s_Singleton and calls Initialize
        // before this returns.
        CameraMovementController cameraMovementController = new GameObject("CameraMovementController").AddComponent<CameraMovementController>();
        return cameraMovementController;
    }

    public static void SetFOV(Camera camera, float fov)
    {
        if (camera == null)
        {
            return;
        }

        camera.ResetProjectionMatrix(); // NOTE: fieldOfView is based on projectionMatrix, meaning we need to reset first
        camera.fieldOfView = AdjustFOVForCurrentAspect(camera, fov);

        // Reference to camera.MakePerspective();
        Matrix4x4 projectionMatrix = camera.projectionMatrix;
        // fieldOfView / 360 * PI is half the angle in radians, so this is the cotangent of the
        // half angle; a 90 degree FOV gives tan(pi/4) = 1, so the entry is 1.
        projectionMatrix[1, 1] = 1.0f / Mathf.Tan(camera.fieldOfView / 360.0f * Mathf.PI);
        // Dividing by aspect keeps the horizontal scale consistent; at 16:9 this entry is 0.5625
        // times the vertical one.
        projectionMatrix[0, 0] = projectionMatrix[1, 1] / camera.aspect;

        camera.projectionMatrix = projectionMatrix;

        // GetComponentsInChildren includes the camera itself and any child cameras, so all of them
        // render with the same projection.
        Camera[] refCams = camera.GetComponentsInChildren<Camera>();
        for (int ii = 0; ii < refCams.Length; ++ii)
        {
            refCams[ii].projectionMatrix = projectionMatrix;
        }
    }

    /// <summary>
    /// Keeps the horizontal view of a 16:9 screen: the result v' satisfies tan(v'/2) = tan(v/2) *
    /// (16/9) / aspect. At 16:9 the FOV is unchanged; at 4:3 the half-angle tangent grows by 4/3,
    /// widening the vertical view so the sides stay visible.
    /// </summary>
    private static float AdjustFOVForCurrentAspect(Camera camera, float fov)
    {
        if (camera == null)
        {
            return fov;
        }
        float vfov = 1.0f / Mathf.Tan(fov / 360.0f * Mathf.PI);
        float hfov = vfov * camera.aspect / REFERENCE_ASPECT;
        fov = Mathf.Atan(1.0f / hfov) * 360 / Mathf.PI;
        return fov;
    }

    /// <summary>
    /// Interpolates between two poses over a duration, shaped by an ease curve that defaults to
    /// ease-in-out from 0 to 1.
    /// </summary>
    public class CameraTransition
    {
        public Core.SimpleTransform m_TransitionOrigin;
        public Core.SimpleTransform m_TransitionDestination;
        private float m_Duration = 0;
        /// <summary>
        /// Starting above zero means a zero duration gives epsilon / 0 = infinity, which Clamp01
        /// turns into 1, instead of 0 / 0 giving NaN; such a transition jumps straight to its
        /// destination.
        /// </summary>
        private float m_Timer = Util.EPSILON;

        private AnimationCurve m_EaseCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        public CameraTransition(float duration)
        {
            m_Duration = duration;
        }

        public CameraTransition(float duration, AnimationCurve ease)
        {
            m_Duration = duration;
            // A curve with fewer than two keys is ignored and the default ease is kept.
            if (ease.keys.Length > 1)
            {
                m_EaseCurve = ease;
            }
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            // Example: 0.5 s into a 2 s transition gives 0.25 before easing.
            float currentTime = Mathf.Clamp01(m_Timer / m_Duration);
            if (m_EaseCurve != null)
            {
                // Clamped again because a custom curve may return values outside 0 to 1.
                currentTime = Mathf.Clamp01(m_EaseCurve.Evaluate(currentTime));
            }
            return Core.SimpleTransform.Lerp(m_TransitionOrigin, m_TransitionDestination, currentTime);
        }

        public bool IsDone()
        {
            return m_Timer >= m_Duration;
        }
    }
    private CameraTransition m_Transition;

    /// <summary>
    /// Pushes the camera toward a target, holds, then pulls back: a punch-in transition, a hold
    /// timer, then a punch-out transition, each phase starting only after the previous one ends.
    /// </summary>
    public class CameraPunch
    {
        private CameraTransition m_PunchIn;
        private CameraTransition m_PunchOut;
        private float m_HoldDuration;
        private float m_Timer = 0;

        public CameraPunch(Vector3 punchTarget, float punchDistance, float punchDuration, float holdDuration, Core.SimpleTransform originOrientation)
        {
            Vector3 displacement = (punchTarget - originOrientation.GetPosition()).normalized;
            // Stops punchDistance short of the target on the line from the start position; origin
            // (0,0,0), target (0,0,10) and distance 3 give (0,0,7) looking along +Z.
            Vector3 punchPosition = punchTarget - displacement * punchDistance;
            Core.SimpleTransform punchOrientation = new Core.SimpleTransform(punchPosition, Quaternion.LookRotation(displacement.normalized));
            m_HoldDuration = holdDuration;
            m_PunchIn = new CameraTransition(punchDuration);
            m_PunchIn.m_TransitionOrigin = originOrientation;
            m_PunchIn.m_TransitionDestination = punchOrientation;
            m_PunchOut = new CameraTransition(punchDuration);
            m_PunchOut.m_TransitionOrigin = punchOrientation;
            m_PunchOut.m_TransitionDestination = originOrientation;
        }

        public Core.SimpleTransform GetPunchOrigin()
        {
            // The punch-out destination is where the camera returns; StartTransition and
            // UpdateOrientation rewrite it so the punch comes back to a pose that moved meanwhile.
            return m_PunchOut.m_TransitionDestination;
        }

        public void SetPunchOrigin(Core.SimpleTransform origin)
        {
            m_PunchOut.m_TransitionDestination = origin;
        }

        public void SetPunchHoldingRotation(Quaternion origin)
        {
            m_PunchIn.m_TransitionDestination.SetRotation(origin);
            m_PunchOut.m_TransitionOrigin.SetRotation(origin);
        }

        public void Update()
        {
            // Update and CalculateOrientation test the same conditions in the same order, so they
            // always agree on the current phase.
            if (!m_PunchIn.IsDone())
            {
                m_PunchIn.Update();
            }
            else if (m_Timer < m_HoldDuration)
            {
                m_Timer += Time.deltaTime;
            }
            else
            {
                m_PunchOut.Update();
            }
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            if (!m_PunchIn.IsDone())
            {
                return m_PunchIn.CalculateOrientation();
            }
            else if (m_Timer < m_HoldDuration)
            {
                return m_PunchIn.m_TransitionDestination;
            }
            else
            {
                return m_PunchOut.CalculateOrientation();
            }
        }

        public bool IsDone()
        {
            // Only the punch-out counts, and its timer advances only after the hold has elapsed.
            return m_PunchOut.IsDone();
        }
    }
    private CameraPunch m_Punch;

    /// <summary>
    /// Turns the camera toward a point for a duration, slerping in over blendDuration at the start
    /// and back out over blendDuration at the end.
    /// </summary>
    public class CameraLookAt
    {
        private float m_Duration;
        private float m_BlendDuration;
        private Transform m_LookAtTransform;
        private float m_Timer = Util.EPSILON;
        private Vector3 m_LookAtPoint = Vector3.zero;

        public CameraLookAt(Transform transform, Vector3 point, float duration, float blendDuration)
        {
            m_Duration = duration;
            m_BlendDuration = blendDuration;
            m_LookAtTransform = transform;
            m_LookAtPoint = point;
        }

        public CameraLookAt(Vector3 point, float duration, float blendDuration)
        {
            m_Duration = duration;
            m_BlendDuration = blendDuration;
            m_LookAtPoint = point;
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public Quaternion CalculateRotation(Core.SimpleTransform camera)
        {
            Vector3 adjustedLookAtPoint = m_LookAtPoint;
            if (m_LookAtTransform != null)
            {
                // With a transform, the point is an offset in that transform's rotated frame, so
                // the look-at follows a moving target.
                adjustedLookAtPoint = m_LookAtTransform.position + m_LookAtTransform.rotation * adjustedLookAtPoint;
            }

            Vector3 camVector = (adjustedLookAtPoint - camera.GetPosition()).normalized;
            Quaternion targetRotation = Quaternion.LookRotation(camVector);

            // Return current rotation in edge cases
            if (IsDone())
            {
                // Returning the root's rotation makes the look-at joint's local rotation identity,
                // so the effect releases without a jump.
                return camera.GetRotation();
            }

            // When duration is shorter than twice blendDuration, this blend-in branch is checked
            // first and wins.
            if (m_Timer <= m_BlendDuration)
            {
                // Example: blendDuration 0.25 and timer 0.1 give a slerp 40% of the way to the
                // target.
                float lerpAmount = Mathf.Clamp01(m_Timer / m_BlendDuration);
                return Quaternion.Slerp(camera.GetRotation(), targetRotation, lerpAmount);
            }

            if (m_Timer > m_Duration - m_BlendDuration)
            {
                // Example: duration 2, blend 0.25, timer 1.9 gives (1.9 - 2 + 0.25) / 0.25 = 0.6
                // of the way back to the root rotation.
                float lerpAmount = Mathf.Clamp01((m_Timer - m_Duration + m_BlendDuration) / m_BlendDuration);
                return Quaternion.Slerp(targetRotation, camera.GetRotation(), lerpAmount);
            }
            return targetRotation;
        }

        public bool IsDone()
        {
            return m_Timer > m_Duration;
        }
    }
    private CameraLookAt m_LookAt;

    /// <summary>
    /// Follows a cutscene's camera locator, blending in from a given pose, and once the cutscene
    /// object is gone blends out to a stored origin pose.
    /// </summary>
    public class CameraAnimation
    {
        private CutScene2 m_CutScene;
        private CameraTransition m_BlendIn;
        private CameraTransition m_BlendOut;
        private bool m_HasStarted;

        public CameraAnimation(CutScene2 cutScene)
        {
            m_CutScene = cutScene;
            // The blend-out duration comes from the cutscene; its start pose is filled in when the
            // cutscene reports it is done.
            m_BlendOut = new CameraTransition(m_CutScene.blendOutDuration);
        }

        public Core.SimpleTransform GetAnimationOrigin()
        {
            return m_BlendOut.m_TransitionDestination;
        }

        public void SetAnimationOrigin(Core.SimpleTransform origin)
        {
            m_BlendOut.m_TransitionDestination = origin;
        }

        public void BlendInToAnimation(Core.SimpleTransform origin, float duration)
        {
            // The blend-in destination is left empty here because CalculateOrientation sets it to
            // the locator on each call, chasing a moving locator.
            m_BlendIn = new CameraTransition(duration);
            m_BlendIn.m_TransitionOrigin = origin;
            m_HasStarted = true;
        }

        public bool HasStarted()
        {
            return m_HasStarted;
        }

        public void Update()
        {
            // Destroy takes effect at the end of the frame, after which Unity's null comparison on
            // the cutscene is true and the blend-out timer starts advancing.
            if (m_CutScene == null)
            {
                m_BlendOut.Update();
            }
            // The controller only calls Update after HasStarted, which BlendInToAnimation sets
            // when it creates m_BlendIn.
            if (!m_BlendIn.IsDone())
            {
                m_BlendIn.Update();
            }
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            // The Cutscene is gone
            if (m_CutScene == null)
            {
                return m_BlendOut.CalculateOrientation();
            }


            if (m_CutScene.isDone)
            {
                // Captures the locator's last pose as the blend-out start before the cutscene
                // object is destroyed.
                m_BlendOut.m_TransitionOrigin = new Core.SimpleTransform(m_CutScene.cutsceneCameraLocator);
                if (m_CutScene.isMirrored)
                {
                    // Mirrored cutscenes reflect the pose across a 2D line through the cutscene's
                    // position along its forward direction.
                    m_BlendOut.m_TransitionOrigin = Core.SimpleTransform.Reflect2D(m_BlendOut.m_TransitionOrigin, new Ray2D(Util.Vector3To2(m_CutScene.transform.position), Util.Vector3To2(m_CutScene.transform.forward)));
                }
                CleanUp();
            }

            if (!m_BlendIn.IsDone())
            {
                m_BlendIn.m_TransitionDestination = new Core.SimpleTransform(m_CutScene.cutsceneCameraLocator);
                if (m_CutScene.isMirrored)
                {
                    m_BlendIn.m_TransitionDestination = Core.SimpleTransform.Reflect2D(m_BlendIn.m_TransitionDestination, new Ray2D(Util.Vector3To2(m_CutScene.transform.position), Util.Vector3To2(m_CutScene.transform.forward)));
                }
                return m_BlendIn.CalculateOrientation();
            }

            Core.SimpleTransform animatedCam = new Core.SimpleTransform(m_CutScene.cutsceneCameraLocator);
            if (m_CutScene.isMirrored)
            {
                animatedCam = Core.SimpleTransform.Reflect2D(animatedCam, new Ray2D(Util.Vector3To2(m_CutScene.transform.position), Util.Vector3To2(m_CutScene.transform.forward)));
            }
            return animatedCam;
        }

        public bool IsDone()
        {
            // All three conditions are needed: blend-in started, cutscene destroyed and blend-out
            // finished.
            return HasStarted() && m_CutScene == null && m_BlendOut.IsDone();
        }

        public void CleanUp()
        {
            if (m_CutScene != null)
            {
                Destroy(m_CutScene.gameObject);
            }
        }
    }
    private CameraAnimation m_Animation;
    private Core.SimpleTransform m_AnimationEndOrientation;

    public void StartTransition(Core.SimpleTransform destination, float duration, AnimationCurve ease = null)
    {
        if (m_Animation != null)
        {
            m_Animation = null;
            Debug.LogError("CameraMovementController.StartTransition: Camera transition started while a camera animation is playing.");
        }

        if (ease == null)
        {
            m_Transition = new CameraTransition(duration);
        }
        else
        {
            m_Transition = new CameraTransition(duration, ease);
        }
        m_Transition.m_TransitionDestination = destination;
        // During a punch the transition starts from the punch's return pose rather than the
        // punched-in pose, so the punch offset is not baked into the move.
        m_Transition.m_TransitionOrigin = (m_Punch == null) ? new SimpleTransform(this.transform) : m_Punch.GetPunchOrigin();
        UpdateOrientation();
    }

    public bool IsInTransition()
    {
        return m_Transition != null;
    }

    public void StartPunch(Vector3 punchTarget, float punchDistance, float punchDuration, float holdDuration)
    {
        // A new punch is ignored while one is running.
        if (m_Punch != null)
        {
            return;
        }

        m_Punch = new CameraPunch(punchTarget, punchDistance, punchDuration, holdDuration, new Core.SimpleTransform(this.transform));
        if (m_Animation != null)
        {
            // An active animation ends here, and the punch returns to the pose the animation would
            // have blended out to.
            m_Punch.SetPunchOrigin(m_Animation.GetAnimationOrigin());
            m_Animation.CleanUp();
            m_Animation = null;
        }

        UpdateOrientation();
    }

    public bool IsInPunch()
    {
        return m_Punch != null;
    }

    public void StartLookAt(Transform transform, Vector3 point, float duration, float blendDuration = 0.25f)
    {
        m_LookAt = new CameraLookAt(transform, point, duration, blendDuration);
        UpdateOrientation();
    }

    public void StartLookAt(Vector3 point, float duration, float blendDuration = 0.25f)
    {
        m_LookAt = new CameraLookAt(point, duration, blendDuration);
        UpdateOrientation();
    }

    public void SetAnimationEndOrientation(Core.SimpleTransform destination)
    {
        // With no animation yet, the pose is stored and consumed by the next SetupAnimation.
        if (m_Animation != null)
        {
            m_Animation.SetAnimationOrigin(destination);
        }
        else
        {
            m_AnimationEndOrientation = destination;
        }
    }

    public void SetupAnimation(CutScene2 cutScene)
    {
        // Animations are ignored during a punch.
        if (m_Punch != null)
        {
            return;
        }

        if (m_Animation != null)
        {
            Debug.LogError("CameraMovementController.SetupAnimation: Cannot start new camera animation while another camera animation is playing.");
            return;
        }

        m_Animation = new CameraAnimation(cutScene);
        // Without a stored end pose, the animation blends out to the current root pose.
        if (m_AnimationEndOrientation == null)
        {
            m_Animation.SetAnimationOrigin(new Core.SimpleTransform(this.transform));
        }
        else
        {
            m_Animation.SetAnimationOrigin(m_AnimationEndOrientation);
            m_AnimationEndOrientation = null;
        }
    }

    /// <summary>
    /// The animation only plays after this call; until then Update and UpdateOrientation skip it.
    /// </summary>
    public void BlendInToAnimation(Core.SimpleTransform origin, float duration)
    {
        if (m_Animation == null)
        {
            Debug.LogError("CameraMovementController.BlendInToAnimation: Camera animation is null.");
        }
        else
        {
            m_Animation.BlendInToAnimation(origin, duration);
            UpdateOrientation();
        }
    }

    public bool IsInAnimation()
    {
        return m_Animation != null;
    }

    /// <summary>
    /// Random positional jitter after a delay, with an amplitude that rises linearly to full
    /// strength at the midpoint and falls back to zero. Its timer advances by TimeScaleManager's
    /// RealDeltaTime instead of Time.deltaTime.
    /// </summary>
    public class CameraShake
    {
        private float m_Duration;
        private float m_Delay;

        private float m_Strength;
        private static readonly float BASE_TREMOR_DURATION = 0.1f;

        private float m_Timer = Util.EPSILON;

        public CameraShake(float strength, float duration, float delay)
        {
            m_Duration = duration;
            m_Delay = delay;
            m_Strength = strength;
        }

        public void Update()
        {
            m_Timer += TimeScaleManager.Get().RealDeltaTime();
        }

        public Core.SimpleTransform CalculateOrientation()
        {
            if (m_Timer < m_Delay)
            {
                // Before the delay ends the offset is zero.
                return new Core.SimpleTransform(Vector3.zero, Quaternion.identity);
            }

            // Triangle envelope: with duration 1, 0.25 s after the delay gives 1 - |1 - 0.5| =
            // 0.5, so strength 3 jitters within plus or minus 1.5; at 0.5 s it reaches the full 3.
            float shakeRatio = 1 - Mathf.Abs(1 - 2 * Mathf.Clamp01((m_Timer - m_Delay) / m_Duration));
            Core.SimpleTransform res = new Core.SimpleTransform(new Vector3(UnityEngine.Random.Range(-shakeRatio * m_Strength, shakeRatio * m_Strength),
                UnityEngine.Random.Range(-shakeRatio * m_Strength, shakeRatio * m_Strength),
                UnityEngine.Random.Range(-shakeRatio * m_Strength, shakeRatio * m_Strength)), Quaternion.identity);
            return res;
        }

        public bool IsDone()
        {
            return m_Timer > m_Delay + m_Duration;
        }
    }
    private CameraShake m_Shake;

    public void StartShake(float strength, float duration, float delay = 0)
    {
        // A new shake replaces any running one and restarts from its own delay.
        m_Shake = new CameraShake(strength, duration, delay);
        UpdateOrientation();
    }

    public class CameraFOVBlend
    {
        public float m_OriginFOV;
        public float m_TargetFOV;

        private float m_Duration = 0;
        private float m_Timer = Util.EPSILON;

        private AnimationCurve m_EaseCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        public CameraFOVBlend(float duration)
        {
            m_Duration = duration;
        }

        public CameraFOVBlend(float duration, AnimationCurve ease)
        {
            m_Duration = duration;
            if (ease.keys.Length > 1)
            {
                m_EaseCurve = ease;
            }
        }

        public void Update()
        {
            m_Timer += Time.deltaTime;
        }

        public float CalculateFOV()
        {
            // The timer starts at epsilon as in CameraTransition, so a zero duration yields 1
            // instead of NaN.
            float currentTime = Mathf.Clamp01(m_Timer / m_Duration);
            if (m_EaseCurve != null)
            {
                currentTime = Mathf.Clamp01(m_EaseCurve.Evaluate(currentTime));
            }
            return Mathf.Lerp(m_OriginFOV, m_TargetFOV, currentTime);
        }

        public bool IsDone()
        {
            return m_Timer > m_Duration;
        }
    }
    private CameraFOVBlend m_FOVBlend;

    private Transform m_LookAtJoint;
    private Transform m_ShakeJoint;

    public void BlendFOV(float fov, float duration, bool temporary, AnimationCurve ease = null)
    {
        // FOV reset if given bad value
        if (fov <= Util.EPSILON)
        {
            fov = DEFAULT_FOV;
        }

        // Set base FOV if not blending to temporary FOV
        if (!temporary)
        {
            // The base FOV is recorded even when the early return below skips the blend.
            SetBaseFOV(fov);
        }

        // Early out if no change is needed
        if (Util.Approximately(fov, m_CurrentFOV))
        {
            return;
        }

        // Blend
        if (ease == null)
        {
            m_FOVBlend = new CameraFOVBlend(duration);
        }
        else
        {
            m_FOVBlend = new CameraFOVBlend(duration, ease);
        }
        // Inverts the aspect adjustment SetFOV applies, turning the camera's actual FOV back into
        // a 16:9-reference value so the blend interpolates in the same units as the target.
        m_FOVBlend.m_OriginFOV = Mathf.Atan(Mathf.Tan(Camera.main.fieldOfView / 360.0f * Mathf.PI) * Camera.main.aspect / REFERENCE_ASPECT) * 360.0f / Mathf.PI;
        m_FOVBlend.m_TargetFOV = fov;
        m_CurrentFOV = fov;
        UpdateOrientation();
    }

    private float m_BaseFOV;
    private float m_CurrentFOV;

    public void SetBaseFOV(float fov)
    {
        m_BaseFOV = fov;
    }

    public float GetBaseFOV()
    {
        return m_BaseFOV;
    }

    void Awake()
    {
        // A second controller destroys its own GameObject, so only the first registered one
        // survives, and Initialize is skipped for the duplicate.
        if (s_Singleton != null)
        {
            Destroy(this.gameObject);
            return;
        }
        s_Singleton = this;
        Initialize();
    }

    void OnDestroy()
    {
        // Only the registered instance clears the static reference, so a destroyed duplicate
        // leaves it untouched.
        if (s_Singleton == this)
        {
            s_Singleton = null;
        }
    }

    void Initialize()
    {
        SetFOV(Camera.main, DEFAULT_FOV);
        SetBaseFOV(DEFAULT_FOV);
        m_CurrentFOV = DEFAULT_FOV;

        // Initialize needs Camera.main; the root and both joints start at the camera's pose, so
        // reparenting the camera does not move it on screen.
        this.transform.position = Camera.main.transform.position;
        this.transform.rotation = Camera.main.transform.rotation;

        m_LookAtJoint = new GameObject("LookAtJoint").transform;
        m_LookAtJoint.parent = this.transform;
        m_LookAtJoint.localPosition = Vector3.zero;
        m_LookAtJoint.localRotation = Quaternion.identity;

        m_ShakeJoint = new GameObject("ShakeJoint").transform;
        m_ShakeJoint.parent = m_LookAtJoint;
        m_ShakeJoint.localPosition = Vector3.zero;
        m_ShakeJoint.localRotation = Quaternion.identity;

        // The hierarchy is root, then LookAtJoint, then ShakeJoint, then the main camera: the root
        // carries transition, punch and animation, LookAtJoint the look-at and ShakeJoint the
        // shake.
        Camera.main.transform.parent = m_ShakeJoint;

        if (onInitialized != null)
        {
            onInitialized(this);
        }
    }

    void Update()
    {
        if (m_Transition != null)
        {
            m_Transition.Update();
        }

        if (m_Punch != null)
        {
            m_Punch.Update();
        }

        if (m_LookAt != null)
        {
            m_LookAt.Update();
        }

        // Animation timers do not run until the blend-in has started.
        if (m_Animation != null && m_Animation.HasStarted())
        {
            m_Animation.Update();
        }

        if (m_Shake != null)
        {
            m_Shake.Update();
        }

        if (m_FOVBlend != null)
        {
            m_FOVBlend.Update();
        }

        // Timers advance first, then a single sampling pass applies all effects for this frame.
        UpdateOrientation();
    }

    void UpdateOrientation()
    {
        // Bails out if the main camera is not under ShakeJoint, for example after another camera
        // becomes main; Update still advances the timers, so effects can finish unseen.
        if (Camera.main == null || Camera.main.transform.parent != m_ShakeJoint)
        {
            return;
        }

        // Zeroing the camera's local pose each frame lets the joints fully determine where it is.
        Camera.main.transform.localPosition = Vector3.zero;
        Camera.main.transform.localRotation = Quaternion.identity;

        if (m_Transition != null)
        {
            Core.SimpleTransform orientation = m_Transition.CalculateOrientation();
            this.transform.position = orientation.GetPosition();
            this.transform.rotation = orientation.GetRotation();
            if (m_Animation != null)
            {
                // The animation and punch return to wherever the transition currently is.
                m_Animation.SetAnimationOrigin(orientation);
            }

            if (m_Punch != null)
            {
                m_Punch.SetPunchOrigin(orientation);
            }

            // Done is checked after sampling, so the last frame lands exactly on the destination.
            if (m_Transition.IsDone())
            {
                m_Transition = null;
            }
        }

        if (m_Punch != null)
        {
            // Sampled after the transition, so the punch pose overwrites the root pose.
            Core.SimpleTransform orientation = m_Punch.CalculateOrientation();
            this.transform.position = orientation.GetPosition();
            this.transform.rotation = orientation.GetRotation();
            if (m_Punch.IsDone())
            {
                m_Punch = null;
            }
        }

        if (m_LookAt != null)
        {
            // Sets the joint's world rotation from the root's position, so the look-at overrides
            // what the camera sees while the root rotation stays intact for other effects.
            m_LookAtJoint.rotation = m_LookAt.CalculateRotation(new Core.SimpleTransform(transform));

            if (m_Animation != null)
            {
                // The root pose excludes the look-at, which lives on the child joint, so the
                // animation returns without it.
                m_Animation.SetAnimationOrigin(new Core.SimpleTransform(this.transform));
            }

            if (m_Punch != null)
            {
                // Keeps the punch's held pose and its return start on the root's current rotation.
                m_Punch.SetPunchHoldingRotation(this.transform.rotation);
            }

            if (m_LookAt.IsDone())
            {
                m_LookAt = null;
            }
        }

        // Applied last among the root effects, so while it plays it wins over the transition and
        // the punch.
        if (m_Animation != null && m_Animation.HasStarted())
        {
            Core.SimpleTransform orientation = m_Animation.CalculateOrientation();
            transform.position = orientation.GetPosition();
            transform.rotation = orientation.GetRotation();

            if (m_Animation.IsDone())
            {
                m_Animation = null;
            }
        }

        if (m_Shake != null)
        {
            Core.SimpleTransform orientation = m_Shake.CalculateOrientation();
            // Offsetting only the shake joint's local pose adds jitter on top of everything else
            // without changing the root poses the other effects record.
            m_ShakeJoint.localPosition = orientation.GetPosition();
            m_ShakeJoint.localRotation = orientation.GetRotation();

            if (m_Shake.IsDone())
            {
                m_Shake = null;
                // Resets the joint so no leftover offset remains after the shake ends.
                m_ShakeJoint.localPosition = Vector3.zero;
                m_ShakeJoint.localRotation = Quaternion.identity;
            }
        }

        if (m_FOVBlend != null)
        {
            // SetFOV applies the aspect adjustment again on each frame of the blend.
            SetFOV(Camera.main, m_FOVBlend.CalculateFOV());

            if (m_FOVBlend.IsDone())
            {
                m_FOVBlend = null;
            }
        }
    }
}
