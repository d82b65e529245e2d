/**
 * Description : Handles common logic for battle characters
 **/
using System;
using UnityEngine;
using Core;
using DarkTonic.MasterAudio;
/// <summary>
/// Keeps a skinned battle character's animator, lighting and helper anchors in step with its
/// animated pose. Awake gathers the animator, capsule collider and skinned renderers. It then
/// builds overhead, average and camera-facing child anchors plus an enlarged input collider, and
/// measures heights from the bone hierarchy. Each Update caches this frame's bone-bounds center and
/// heights. Each LateUpdate pushes the light direction into materials, moves the anchors by
/// blending fixed and per-frame heights, and runs any pending recenter. Hiding and recentering both
/// switch renderers off until Update or a later LateUpdate switches them back on, and a killing hit
/// can start an end-of-battle camera punch.
/// </summary>
public class BattleChar : MonoBehaviour
{
    #region PUBLIC_STATIC_PROPERTIES
    public static readonly float OVER_OVERHEADPANEL_OFFSET = 1.75f;
    /// <summary>
    /// Base light direction in the character's local space. Its x sign is negated for flipped
    /// characters, and UpdateLightVector drops the w component when transforming it.
    /// </summary>
    public static readonly Vector4 LIGHT_VECTOR = new Vector4(0.6f, 0.7f, 0.4f, 1.0f);
    /// <summary>
    /// Weight given to half the collider length in GetSizeRating; the summed fixed heights get the
    /// remaining 0.35.
    /// </summary>
    public static readonly float SIZE_RATING_RATIO = 0.65f;
    public static readonly float SIZE_RATING_PIVOT = 1.85f;
    public static readonly float SIZE_RATING_SCALER = 0.75f;
    /// <summary>
    /// These pivots map total fixed height onto GetHeightRating: 2.0 gives 0, 4.5 gives 1 and 3.25
    /// gives 0.5. Results outside that range are not clamped.
    /// </summary>
    public static readonly float HIGH_HEIGHT_PIVOT = 4.50f;
    public static readonly float LOW_HEIGHT_PIVOT = 2.00f;
    /// <summary>
    /// Parameter names are hashed once so the animator wrappers below pass ints instead of strings.
    /// </summary>
    public static readonly int ANIMATOR_INT_ACTIONNUM = Animator.StringToHash("actionNum");
    public static readonly int ANIMATOR_BOOL_DEAD = Animator.StringToHash("dead");
    public static readonly int ANIMATOR_BOOL_CHARGINGUP = Animator.StringToHash("chargingUp");
    public static readonly int ANIMATOR_TRIGGER_SELECT = Animator.StringToHash("select");
    public static readonly int ANIMATOR_TRIGGER_ACTION = Animator.StringToHash("action");
    public static readonly int ANIMATOR_TRIGGER_GETHIT = Animator.StringToHash("getHit");
    public static readonly int ANIMATOR_TRIGGER_GETBUFF = Animator.StringToHash("getBuff");
    public static readonly int ANIMATOR_TRIGGER_BOSSINTRO = Animator.StringToHash("bossIntro");
    public static readonly int ANIMATOR_TRIGGER_EXITBOSSINTRO = Animator.StringToHash("bossIntroExit");
    public static readonly int ANIMATOR_TRIGGER_INTROIDLE = Animator.StringToHash("introIdle");
    #endregion

    #region INSPECTOR_PROPERTIES
    /// <summary>
    /// When true, CalculateFixedDimensions may overwrite fixedUpperHeight and fixedLowerHeight from
    /// bone bounds, and per-frame heights follow the bones. When false, the fixed values set here
    /// are used as given.
    /// </summary>
    public bool dynamicDimensions = true;
    public Transform mirrorableEffectsParent;
    public Transform midMarker;
    public float fixedUpperHeight = 0.0f;
    public float fixedLowerHeight = 0.0f;
    public float verticalMenuOffset = 0.0f;
    public Vector3 menuRotationOffset = Vector3.zero;
    public bool dontMirror = false;
    public int safeActionNum = -1;
    /// <summary>
    /// If set, Awake fires the introIdle trigger once, after all setup.
    /// </summary>
    public bool triggerIntroIdle = false;
    [SerializeField]
    private Transform[] ignoredBones = new Transform[]{};
    [SerializeField]
    private string soundGroupId = "character";
    #endregion

    #region PUBLIC_NON_SERIALIZED_PROPERTIES
    [NonSerialized]
    public Camera characterCamera;
    [NonSerialized]
    public Transform overheadTransform;
    [NonSerialized]
    public Transform averageTransform;
    [NonSerialized]
    public Transform cameraFacingMidmarker;
    [NonSerialized]
    public CapsuleCollider characterCollider;
    [NonSerialized]
    public CapsuleCollider inputCollider;
    /// <summary>
    /// Extra height added to both the fixed and the dynamic overhead point.
    /// </summary>
    [NonSerialized]
    public float overheadOffset = 0.0f;
    /// <summary>
    /// Marks that the first hit after death was handled, so later hits skip the end-of-battle
    /// check. SetAnimatorDead clears it whenever the dead flag actually changes.
    /// </summary>
    [NonSerialized]
    public bool recievedKillingHit = false;
    [NonSerialized]
    public BattleCharacter battleCharacter;
    #endregion

    #region PRIVATE_CONSTANTS
    /// <summary>
    /// Example: with collider height 2 and radius 0.5, the input capsule gets height 3 and radius
    /// min(1.25, 1.5) = 1.25.
    /// </summary>
    private static readonly float INPUT_COLLIDER_RADIUS_MULTIPLIER = 2.5f;
    private static readonly float INPUT_COLLIDER_HEIGHT_MULTIPLIER = 1.5f;
    /// <summary>
    /// Seconds taken to blend the overhead anchor between the dynamic and fixed points after the
    /// locked state changes.
    /// </summary>
    private static readonly float LOCK_UNLOCK_DURATION = 0.5f;
    /// <summary>
    /// Tried in order by FindRootBone, ignoring case; the first name found below this transform
    /// wins.
    /// </summary>
    private static readonly string[] ROOT_BONE_NAMES = new string[]
    {
        "bn_SpineB01",
        "bn_SpB01",
        "spineBase_JNT",
        "bn_SpineBase02",
        "spineBase_ctrl_JNT",
        "bn_SpA01",
        "bn_SpineA01",
        "JNT_Character01",
    };
    /// <summary>
    /// Animator states in which the overhead anchor settles on the fixed point instead of following
    /// the bone bounds.
    /// </summary>
    private static readonly int[] LOCKED_STATE_NAME_HASHES = new int[]
    {
        Animator.StringToHash("passiveGetHit"),
        Animator.StringToHash("getHit"),
        Animator.StringToHash("death"),
        Animator.StringToHash("idleBreak"),
        Animator.StringToHash("idle"),
        Animator.StringToHash("chargingIdle"),
        Animator.StringToHash("buff"),
    };
    #endregion

    #region PRIVATE_MEMBER_PROPERTIES
    private Animator animator = null;
    private Transform rootBone = null; 
    private bool dimensionsCalculated = false;
    private bool flipped = false;
    /// <summary>
    /// repositionOverRoot requests a recenter, and waitAFrameForReposition makes the first
    /// PerformReposition call after the request only wait.
    /// </summary>
    private bool repositionOverRoot = false;
    private bool waitAFrameForReposition = false;

    /// <summary>
    /// positionLocked remembers the last locked result from UpdatePosition. The timer starts at
    /// full duration, so no blend runs before the first change.
    /// </summary>
    private bool positionLocked = true;
    private float lockUnlockTimer = LOCK_UNLOCK_DURATION;
    private SkinnedMeshRenderer[] skinnedMeshRenders = new SkinnedMeshRenderer[]{};

    private bool isHiding = false;
	private float hideTimer = 0.0f;
	private float hideDuration = 0.0f;

    private int lightVectorID = -1;
    /// <summary>
    /// Per-frame cache written by CalculateAndCacheDynamicDimensions and read by UpdatePosition,
    /// CalculateFixedDimensions and PerformReposition.
    /// </summary>
    private Vector3 averagePointThisFrame = Vector3.zero;
    private float upperHeightThisFrame = 0.0f;
    private float lowerHeightThisFrame = 0.0f;
    #endregion

    #region PUBLIC_METHODS
    public Animator GetAnimator()
    {
        return animator;
    }
    public void SetAnimator(Animator animator)
    {
        this.animator = animator;
    }
    public int GetAnimatorCurrentStateHash()
    {
        // Reads layer 0 only and needs a non-null animator, unlike UpdatePosition, which checks
        // first.
        return animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
    }
    public void SetAnimatorTriggerByHash(int hash)
    {
        animator.SetTrigger(hash);
    }
    public void SetAnimatorTriggerByName(string name)
    {
        animator.SetTrigger(name);
    }
    public void SetAnimatorActionNum(int actionNum)
    {
        animator.SetInteger(ANIMATOR_INT_ACTIONNUM, actionNum);
    }
    public bool IsAnimatorDead()
    {
        return animator.GetBool(ANIMATOR_BOOL_DEAD);
    }
    public void SetAnimatorDead(bool dead)
    {
        // The early return means the log and the reset of recievedKillingHit happen only on a real
        // transition.
        if (IsAnimatorDead() == dead)
            return;
        
        Debug.Log(gameObject.name + " dead: " + dead);
        recievedKillingHit = false;
        animator.SetBool(ANIMATOR_BOOL_DEAD, dead);
    }
    public bool IsAnimatorChargingUp()
    {
        return animator.GetBool(ANIMATOR_BOOL_CHARGINGUP);
    }
    public void SetAnimatorChargingUp(bool chargingUp)
    {
        animator.SetBool(ANIMATOR_BOOL_CHARGINGUP, chargingUp);
    }
    public void TriggerAnimatorSelect()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_SELECT);
    }
    public void TriggerAnimatorAction()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_ACTION);
    }
    public void TriggerAnimatorHit()
    {
        // The end-of-battle check runs only when the character is dead both in the animator and in
        // its battle data, and only on the first such hit.
        if (IsAnimatorDead() && battleCharacter != null && battleCharacter.character.isDead)
        {
            // The punch is skipped while the camera is already punching, once a killing hit was
            // handled, when no BattleManager exists, or when its endOfBattlePunch flag is set.
            if (!CameraMovementController.Get().IsInPunch() && !recievedKillingHit
                    && BattleManager.Instance() != null && !BattleManager.Instance().endOfBattlePunch)
            {
                int currentWave = BattleManager.Instance().currentWave;
                // A draft dungeon always counts as having no next wave. The second condition holds
                // for any hero in a draft dungeon, or for an enemy whose current wave group is
                // dead; both conditions must hold.
                bool nextWaveDoesNotExist = BattleInitData.isDraftDungeon
                    || !BattleManager.Instance().characterManager.doesEnemyGroupExist(currentWave + 1);
                bool playerUnitsWipedOut = (BattleInitData.isDraftDungeon && battleCharacter.isHeroTeam)
                    || (!battleCharacter.isHeroTeam && BattleManager.Instance().characterManager.isEnemyGroupDead(currentWave));
                if (nextWaveDoesNotExist && playerUnitsWipedOut)
                {
                    PerformEndOfBattlePunch();
                }
            }
            // Set even when no punch ran, so only the first hit after death is checked.
            recievedKillingHit = true;
        }

        // The hit trigger fires in every case, dead or alive.
        animator.SetTrigger(ANIMATOR_TRIGGER_GETHIT);
    }
    public void TriggerAnimatorBuff()
    {
        // Buff reactions are not played on a dead character.
        if (IsAnimatorDead())
            return;
        
        animator.SetTrigger(ANIMATOR_TRIGGER_GETBUFF);
    }
    public void TriggerAnimatorIntro()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_BOSSINTRO);
    }
    public void TriggerAnimatorExitIntro()
    {
        animator.SetTrigger(ANIMATOR_TRIGGER_EXITBOSSINTRO);
    }
    public void Vanish(float duration)
	{
        // Update switches the renderers back on once hideTimer exceeds the duration or the
        // animator is marked dead. A zero duration ends hiding on the first Update with positive
        // delta time.
        isHiding = true;
        hideTimer = 0.0f;
        hideDuration = duration;

        foreach (SkinnedMeshRenderer renderer in skinnedMeshRenders)
            renderer.enabled = false; // Hide immediately.
	}
    public bool IsHiding()
	{
		return isHiding;
	}
    public void RepositionOverRoot()
    {
        // The recenter happens on the second PerformReposition call after this one, from Awake or
        // LateUpdate, and that call switches the renderers back on.
        repositionOverRoot = true;
        waitAFrameForReposition = true;

        foreach (SkinnedMeshRenderer renderer in skinnedMeshRenders)
            renderer.enabled = false; // Hide immediately.
    }

    public void CalculateFixedDimensions()
    {
        if (animator == null || rootBone == null || characterCollider == null)
            return;

        // Example: position y 0, collider center y 1, scale y 1 and vertical height 2 give pivotY
        // 1 and overheadPointY 2. A bounds center at 0.9 then yields upper 1.1 and lower 0.9. A
        // center outside that span leaves the fixed values unchanged.
        if (dynamicDimensions)
        {
            float pivotY = transform.position.y + characterCollider.center.y * transform.localScale.y;
            float overheadPointY = pivotY + GetColliderHeight() / 2.0f * transform.localScale.y;
            float midPointY = averagePointThisFrame.y;
            if (midPointY < overheadPointY && transform.position.y < midPointY)
            {
                fixedUpperHeight = overheadPointY - midPointY;
                fixedLowerHeight = midPointY - transform.position.y;
            }
        }

        dimensionsCalculated = true;
    }
	public void SetDropShadowActive(bool active)
	{
        // The shadow's parent must carry a SnapToGround component, which is set to match ground
        // rotation on the "ground" layer only.
        Transform shadow = Util.FindChildIgnoreCase(transform, "shadow");
        if (shadow == null)
        {
            Debug.LogError(gameObject.name + ".BattleChar.SetDropShadowActive:"
                    + " Cannot find game object with name \"" + "shadow" + "\"(ignores case).");
            return;
        }

        shadow.gameObject.SetActive(active);
        // Small local forward offset, negated when the character is flipped.
        shadow.localPosition = Vector3.forward * 0.03f;
        if (flipped)
            shadow.localPosition *= -1.0f;
        SnapToGround snapToGround = shadow.parent.GetComponent<SnapToGround>();
        snapToGround.snapRotation = false;
        snapToGround.matchGroundRotation = true;
        snapToGround.mask = LayerMask.GetMask(new string[]{"ground"});
	}
    public void flip()
    {
        // Every assignment below sets absolute values, so calling flip again leaves the result
        // unchanged.
        if (dontMirror || animator == null)    // Do not mirror boss
            return;

		flipped = true;
        if (mirrorableEffectsParent != null)
            mirrorableEffectsParent.localScale = new Vector3(-1, 1, 1);
        // Turning 180 degrees about y and then negating local z scale gives a net mirror of the
        // local x axis.
        animator.transform.localEulerAngles = new Vector3(0, 180, 0);
        animator.transform.localScale = new Vector3(1, 1, -1);

        // Also flip all child animators.
        Animator[] childAnimators = GetComponentsInChildren<Animator>(true);
        foreach (Animator childAnimator in childAnimators)
        {
            if (childAnimator.GetInstanceID() == animator.GetInstanceID())
                continue;
            else
            {
                childAnimator.transform.localEulerAngles = new Vector3(0, 180, 0);
                childAnimator.transform.localScale= new Vector3(1, 1, -1);
            }
        }
    }
    public bool wasCharFlipped()
    {
        return flipped;
    }
    public float GetSizeRating()
    {
        // Example: a vertical capsule with radius 0.5 has length 1.0, so 0.5 × 0.65 = 0.325. Fixed
        // heights summing to 2.0 add 2.0 × 0.35 = 0.7, for a rating of 1.025.
        return GetColliderLength() / 2.0f * SIZE_RATING_RATIO + (fixedLowerHeight + fixedUpperHeight) * (1 - SIZE_RATING_RATIO);
    }
    public float GetHeightRating()
    {
        return (fixedLowerHeight + fixedUpperHeight - LOW_HEIGHT_PIVOT) / (HIGH_HEIGHT_PIVOT - LOW_HEIGHT_PIVOT);
    }

    public Vector3 GetFixedOverheadPoint(float verticalOffset = 0)
    {
        // Fixed points ignore the current pose. The overhead point sits lower plus upper height
        // above the transform, and the midpoint sits at the lower height.
        return transform.position + Vector3.up * (fixedLowerHeight + fixedUpperHeight + overheadOffset + verticalOffset);
    }
    public Vector3 GetFixedMidPoint(float verticalOffset = 0)
    {
        return transform.position + Vector3.up * (fixedLowerHeight + verticalOffset);
    }
    #endregion

    #region PRIVATE_METHODS
    private void Awake()
    {
        // Looked up once; UpdateLightVector uses the id on every material each frame.
        lightVectorID = Shader.PropertyToID("_LightVector");
        for (int b = 0; b < ignoredBones.Length; b++)
        {
            if (ignoredBones[b] == null)
            {
                Debug.LogError(gameObject.name + ".BattleChar.CalculateMinMax: Null element in ignoredBones.", gameObject);
            }
        }
        RendererInfoStorage[] rendererInfoStorages = gameObject.GetComponentsInChildren<RendererInfoStorage>();
        foreach (RendererInfoStorage storage in rendererInfoStorages)
        {
            storage.SetupShaders();
        }

        // Only the first Animator found in children is stored; flip and all animator wrappers act
        // on it.
        animator = GetComponentInChildren<Animator>();
        characterCollider = GetComponent<CapsuleCollider>();
        skinnedMeshRenders = GetComponentsInChildren<SkinnedMeshRenderer>();

        // Disable receiveShadows on all SkinnedMeshRenders for mobile games
        // Until we find out a way to fix to artifacts caused by light reflecting on our normal maps
        for (int i = 0; i < skinnedMeshRenders.Length; i++)
        {
            skinnedMeshRenders[i].receiveShadows = false;
        }

        // Anchors start at the character origin; UpdatePosition later moves the overhead and
        // average anchors in world space.
        overheadTransform = new GameObject("OverheadTransform").transform;
        overheadTransform.SetParent(transform);
        overheadTransform.localPosition = Vector3.zero;
        overheadTransform.localRotation = Quaternion.identity;

        averageTransform = new GameObject("AverageTransform").transform;
        averageTransform.SetParent(transform);
        averageTransform.localPosition = Vector3.zero;
        averageTransform.localRotation = Quaternion.identity;

        cameraFacingMidmarker = new GameObject("CameraFacingMidmarker").transform;
        cameraFacingMidmarker.SetParent(transform);
        cameraFacingMidmarker.localPosition = Vector3.zero;
        cameraFacingMidmarker.localRotation = Quaternion.identity;

        // Order matters here. The root bone must be found before the dimension steps, which return
        // early without it. CalculateFixedDimensions reads the average point cached just before
        // it, and UpdatePosition needs the anchors created above.
        FindRootBone();
        CalculateAndCacheDynamicDimensions();
        CalculateFixedDimensions();
        UpdatePosition();

        // Without a capsule collider, neither the input collider nor the billboard is created.
        if (characterCollider != null)
        {
            float inputColliderHeight = characterCollider.height * INPUT_COLLIDER_HEIGHT_MULTIPLIER;
            // Capping the radius at half the height keeps the capsule valid: radius 1 and height 2
            // give height 3 and radius min(2.5, 1.5) = 1.5.
            float inputColliderRadius = Mathf.Min(
                characterCollider.radius * INPUT_COLLIDER_RADIUS_MULTIPLIER,
                inputColliderHeight * 0.5f);
            inputCollider = new GameObject("InputCollider").AddComponent<CapsuleCollider>();
            inputCollider.transform.SetParent(transform);
            inputCollider.transform.localPosition = Vector3.zero;
            inputCollider.transform.localRotation = Quaternion.identity;
            inputCollider.center = characterCollider.center;
            inputCollider.radius = inputColliderRadius;
            inputCollider.height = inputColliderHeight;
            inputCollider.gameObject.layer = gameObject.layer;
            inputCollider.direction = characterCollider.direction;

            // Keeps the camera-facing marker at twice the collider radius from the origin, raised
            // to the fixed lower height computed above.
            Billboard billboard = cameraFacingMidmarker.gameObject.AddComponent<Billboard>();
            billboard.m_Origin = transform;
            billboard.m_DistanceFromOrigin = characterCollider.radius * 2;
            billboard.m_OffsetFromOrigin = new Vector3(0, fixedLowerHeight, 0);
        }

        // Note : Load sound effect
        AudioManager.Instance.LoadSoundGroup(soundGroupId
                , GetComponentInChildren<DarkTonic.MasterAudio.DynamicSoundGroupCreator>()
                , GetComponent<ActionStateHandler>());

        // Run once here so lighting and anchors are set before the first LateUpdate.
        UpdateLightVector();
        UpdatePosition();
        PerformReposition();

        if (triggerIntroIdle)
            SetAnimatorTriggerByHash(ANIMATOR_TRIGGER_INTROIDLE);
    }

    private void OnDestroy()
    {
        // Unloads only when an AudioManager instance still exists.
        if (AudioManager.Instance != null)
            AudioManager.Instance.UnloadSoundGroup(soundGroupId);
    }

    private void Update()
    {
        if (isHiding)
        {
            hideTimer += Time.deltaTime;
            // Hiding also ends early once the animator is marked dead.
            if (hideTimer > hideDuration || animator.GetBool(ANIMATOR_BOOL_DEAD))
            {
                isHiding = false;
                foreach (SkinnedMeshRenderer renderer in skinnedMeshRenders)
                    renderer.enabled = true;
            }
        }

        // Bounds are recomputed each Update for the anchor and recenter steps in LateUpdate.
        CalculateAndCacheDynamicDimensions();
    }

    private void LateUpdate()
    {
        // Runs after animation each frame: light direction first, then anchors, then any pending
        // recenter.
        UpdateLightVector();
        UpdatePosition();
        PerformReposition();
    }

    private void FindRootBone()
    {
        foreach (string rootBoneName in ROOT_BONE_NAMES)
        {
            rootBone = Util.FindChildIgnoreCase(transform, rootBoneName);
            if (rootBone != null)
                break;
        }
    }
    /// <summary>
    /// Direction 1 is the y axis. For a vertical capsule, the length along the ground is the
    /// diameter and the height is the capsule height; other axes swap the two.
    /// </summary>
    private float GetColliderLength()
    {
        return characterCollider.direction == 1
            ? characterCollider.radius * 2.0f
            : characterCollider.height;
    }
    private float GetColliderHeight()
    {
        return characterCollider.direction == 1
            ? characterCollider.height
            : characterCollider.radius * 2.0f;
    }
    private void PerformReposition()
    {
        if (repositionOverRoot)
        {
            if (!waitAFrameForReposition)
            {
                // Both points are flattened to the transform's height, so only the horizontal
                // offset is corrected. Without a root bone the target is the bounds center;
                // otherwise it is the midpoint between the bounds center and the root bone.
                Vector3 averagePointNoHeightThisFrame = averagePointThisFrame;
                averagePointNoHeightThisFrame.y = transform.position.y;
                if (rootBone == null)
                {
                    // The transform takes the negated local offset of the target, and the collider
                    // center is moved by the opposite of the new local position.
                    transform.localPosition = -transform.InverseTransformPoint(averagePointNoHeightThisFrame);
                    characterCollider.center += -transform.localPosition;
                }
                else
                {
                    Vector3 rootBonePointNoHeight = rootBone.position;
                    rootBonePointNoHeight.y = transform.position.y;
                    transform.localPosition = -transform.InverseTransformPoint((averagePointNoHeightThisFrame + rootBonePointNoHeight) / 2.0f);
                    characterCollider.center += -transform.localPosition;
                }
                
                repositionOverRoot = false;

                foreach (SkinnedMeshRenderer renderer in skinnedMeshRenders)
                    renderer.enabled = true;
            }

            // Cleared on each call while a recenter is pending, so the first call only waits.
            waitAFrameForReposition = false;
        }
    }
    private void PerformEndOfBattlePunch()
    {
        // Slows time, punches the camera toward the average anchor, then makes it look at that
        // anchor.
        TimeScaleFX.SpawnTimeScaleFX(0.15f, 0.40f, true);
        Vector3 verticalOffset = 0.0f * this.fixedUpperHeight * Vector3.up;
        CameraMovementController.Get().StartPunch(averageTransform.position + verticalOffset, 32.0f, 0.05f, 0.3f);
        CameraMovementController.Get().StartLookAt(averageTransform, verticalOffset, 0.4f, 0.05f);
    }
    private void UpdateLightVector()
    {
        // Flipped characters negate x before the world transform. MultiplyVector takes a Vector3,
        // so w is dropped and the written vector has w 0.
        Vector4 lightVector = LIGHT_VECTOR;
        if (flipped)
            lightVector.x *= -1;
        lightVector = transform.localToWorldMatrix.MultiplyVector(lightVector);
        lightVector.Normalize();
        foreach (SkinnedMeshRenderer renderer in skinnedMeshRenders)
        {
            // Each material with the property, on each skinned renderer, gets the vector on every
            // call.
            foreach (Material material in renderer.materials)
            {
                if (material.HasProperty(lightVectorID))
                {
                    material.SetVector(lightVectorID, lightVector);
                }
            }
        }
    }
    private void UpdatePosition()
    {
        if (animator == null || rootBone == null || characterCollider == null)
            return;
        
        // Locked means the active animator's current state is in LOCKED_STATE_NAME_HASHES; a
        // disabled animator never counts as locked.
        bool positionHasHeightLocked = false;
        for (int b = 0; b < LOCKED_STATE_NAME_HASHES.Length; b++)
        {
            if (animator.isActiveAndEnabled
                    && GetAnimatorCurrentStateHash() == LOCKED_STATE_NAME_HASHES[b])
            {
                positionHasHeightLocked = true;
                break;
            }
        }
        // Any change in locked state restarts the blend timer from zero.
        if (positionHasHeightLocked != positionLocked)
        {
            positionLocked = positionHasHeightLocked;
            lockUnlockTimer = 0.0f;
        }
        if (lockUnlockTimer < LOCK_UNLOCK_DURATION)
            lockUnlockTimer += Time.deltaTime;

        Vector3 fixedOverheadPoint = GetFixedOverheadPoint();
        Vector3 dynamicOverheadPoint = averagePointThisFrame + Vector3.up * (upperHeightThisFrame + overheadOffset);
        // Example: 0.25 s after locking, the overhead anchor sits halfway between the dynamic and
        // fixed points and reaches the fixed point at 0.5 s. Unlocking blends the other way.
        if (positionHasHeightLocked)
        {
            overheadTransform.position = Vector3.Lerp(
                    dynamicOverheadPoint,
                    fixedOverheadPoint,
                    Mathf.Clamp01(lockUnlockTimer / LOCK_UNLOCK_DURATION));
        }
        else
        {
            overheadTransform.position = Vector3.Lerp(
                    fixedOverheadPoint,
                    dynamicOverheadPoint,
                    Mathf.Clamp01(lockUnlockTimer / LOCK_UNLOCK_DURATION));
        }

        // The average anchor keeps the transform's horizontal position and takes only the height
        // of the bounds center.
        averageTransform.position = new Vector3(transform.position.x, averagePointThisFrame.y, transform.position.z);
    }
    private void CalculateAndCacheDynamicDimensions()
    {
        // Missing references fall back to the fixed heights above the transform. With fixed
        // dimensions, the root bone position stands in for the center.
        if (animator == null || rootBone == null || characterCollider == null)
        {
            averagePointThisFrame = transform.position + Vector3.up * fixedLowerHeight;
            upperHeightThisFrame = fixedUpperHeight;
            lowerHeightThisFrame = fixedLowerHeight;
            return;
        }

        if (!dynamicDimensions)
        {
            averagePointThisFrame = rootBone.position;
            upperHeightThisFrame = fixedUpperHeight;
            lowerHeightThisFrame = fixedLowerHeight;
            return;
        }

        // min and max start at the float extremes, so the first visited bone sets both.
        Vector3 min = float.MaxValue * Vector3.one;
        Vector3 max = float.MinValue * Vector3.one;
        CalculateMinMax(rootBone, ref min, ref max, ignoredBones);
        // The center is the midpoint of the bone box, and per-frame heights never fall below the
        // fixed heights.
        averagePointThisFrame = Vector3.Lerp(min, max, 0.5f);
        upperHeightThisFrame = Mathf.Max(max.y - averagePointThisFrame.y, fixedUpperHeight);
        lowerHeightThisFrame = Mathf.Max(averagePointThisFrame.y - transform.position.y, fixedLowerHeight);
    }
    #endregion

    /**
     * Recursive function to get max and min values of the character
     */
    private void CalculateMinMax(Transform t, ref Vector3 min, ref Vector3 max, Transform[] ignoredTransforms = null)
    {
        // Walks every descendant of t depth-first, widening min and max by each bone's world
        // position. Matching uses the ignoredBones field by instance id, and skipped bones are
        // still descended into, so their children count.
        if (t == null)
        {
            return;
        }

        foreach (Transform child in t)
        {
            bool shouldIgnore = false;
            for (int b = 0; b < ignoredBones.Length; b++)
            {
                if (ignoredBones[b] == null)
                    continue;

                if (ignoredBones[b].GetInstanceID() == child.GetInstanceID())
                {
                    shouldIgnore = true;
                    break;
                }
            }
            if (!shouldIgnore)
            {
                max = Vector3.Max(max, child.position);
                min = Vector3.Min(min, child.position);
            }

            CalculateMinMax(child, ref min, ref max, ignoredTransforms);
        }
    }

    #region RUNTIME_DEBUG
    private void OnDrawGizmos()
    {
        // In the editor, references are found lazily and dimensions recomputed so the gizmo
        // follows the model. With dynamicDimensions set, this also rewrites the fixed height
        // fields.
        if (!Application.isPlaying)
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>();
            if (characterCollider == null)
                characterCollider = GetComponent<CapsuleCollider>();
            if (rootBone == null)
                FindRootBone();

            CalculateAndCacheDynamicDimensions();
            CalculateFixedDimensions();
        }

        Gizmos.color = Color.blue;
        // Draws a thin blue box at the fixed midpoint, sized by the collider diameter and its
        // ground length.
        if (characterCollider != null)
            Gizmos.DrawCube(GetFixedMidPoint(), new Vector3(characterCollider.radius * 2, 0.15f, GetColliderLength()));
    }

    #endregion RUNTIME_DEBUG
}
