/*
 * Shows a carousel of three randomly chosen character models and can reveal an extra model after a
 * set number of spins. After an optional start delay, Update calls Initialize once. Initialize
 * shuffles the character data and builds the models through SetUpCharacter, stashing the original
 * materials of the reveal model. Each frame Update turns elapsed time into a phase between 0 and 1
 * for each model, staggered by a third of the period, and UpdateObject maps that phase to
 * position, yaw, scale and a shader blend value. Past m_SpinsUntilReveal laps the carousel models
 * stop at phase 0 and the reveal model fades in, then gets its materials back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterRotationBehaviour : MonoBehaviour
{
    public Material m_Material;
    public float m_StartTimer = 0f;
    /// <summary>
    /// Zero or less turns the reveal off: no reveal model is built and the carousel keeps cycling.
    /// </summary>
    public int m_SpinsUntilReveal = -1;
    /// <summary>
    /// Seconds for one model to travel its whole path, from phase 0 to phase 1.
    /// </summary>
    public float m_Period = 30f;
    public AnimationCurve m_XCurve = new AnimationCurve();
    public float m_XCurveScale = 5f;
    public AnimationCurve m_YCurve = new AnimationCurve();
    public float m_YCurveScale = 5f;
    public AnimationCurve m_ZCurve = new AnimationCurve();
    public float m_ZCurveScale = 5f;
    public AnimationCurve m_BlendInCurve = new AnimationCurve();
    public AnimationCurve m_ObjectScale = new AnimationCurve();
    /// <summary>
    /// Target uniform scale, reduced in UpdateObject so the scaled height stays within 40 units
    /// before the m_ObjectScale curve is applied.
    /// </summary>
    public float m_MaxScale = 8f;
    public float m_RevealTime = 3f;

    /// <summary>
    /// Stays empty until Initialize runs; Update treats an empty array as the signal to initialize.
    /// </summary>
    private Transform[] mObjects = new Transform[0];
    private Transform mRevealObject = null;
    private float mTimer = 0f;
    private float mRevealTimer = 0f;
    /// <summary>
    /// Original materials of the reveal model in renderer and slot order, consumed by Update once
    /// the reveal ramp ends.
    /// </summary>
    private List<Material> mRevealMaterials = new List<Material>();

    /// <summary>
    /// Returns the first loadable character at or after classIndex, wrapping around the list, or
    /// null when no prefab in the list loads. Only a successful load moves classIndex, and only by
    /// one. When oldMats is given, the model's original materials are appended to it.
    /// </summary>
    private Transform SetUpCharacter(List<GSCharacter> classList, ref int classIndex, List<Material> oldMats = null)
    {
        for (int i = 0; i < classList.Count; i++)
        {
            GSCharacter character = classList[(classIndex + i) % classList.Count];
            GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(character.resourceName);

            if (prefab == null)
            {
                continue;
            }
            else
            {
                classIndex++;
            }

            Transform obj = Object.Instantiate(prefab).transform;
            obj.parent = transform;
            obj.localPosition = Vector3.zero;
            // Every script on the copy is destroyed, leaving only its transforms, renderers and
            // other non-script components.
            MonoBehaviour[] scripts = obj.GetComponentsInChildren<MonoBehaviour>();
            foreach (MonoBehaviour script in scripts)
                Destroy(script);

            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
            List<Material> allOldMats = new List<Material>(renderers.Length);

            foreach (Renderer renderer in renderers)
            {
                // Only skinned meshes are kept; every other renderer is removed.
                if (renderer.GetType() != typeof(SkinnedMeshRenderer))
                {
                    Object.Destroy(renderer);
                }
                else
                {
                    Material[] oldMaterials = renderer.materials;
                    // Every slot is pointed at m_Material. The loop below then copies each slot's
                    // texture, colour and surface values from the original material.
                    Material[] newMaterials = new Material[renderer.materials.Length];
                    for (int i1 = 0; i1 < newMaterials.Length; i1++)
                    {
                        newMaterials[i1] = m_Material;
                    }

                    renderer.materials = newMaterials;

                    for (int i2 = 0; i2 < renderer.materials.Length; i2++)
                    {
                        // Texture lookup order is mainTexture, then _MainTexture if present, then
                        // _MainTex if present, so _MainTex wins when a material has both.
                        Texture tex = oldMaterials[i2].mainTexture;
                        if (oldMaterials[i2].HasProperty("_MainTexture"))
                            tex = oldMaterials[i2].GetTexture("_MainTexture");
                        if (oldMaterials[i2].HasProperty("_MainTex"))
                            tex = oldMaterials[i2].GetTexture("_MainTex");
                            
                        renderer.materials[i2].SetTexture("_MainTex", tex);
                        renderer.materials[i2].color = oldMaterials[i2].color;
                        renderer.materials[i2].SetFloat("_Smoothness", oldMaterials[i2].GetFloat("_Smoothness"));
                        renderer.materials[i2].SetFloat("_Metallicity", oldMaterials[i2].GetFloat("_Metallicity"));
                        renderer.materials[i2].SetFloat("_Wrap", oldMaterials[i2].GetFloat("_Wrap"));
                    }

                    // Kept in the same renderer-then-slot order that Update later uses to hand the
                    // materials back.
                    allOldMats.AddRange(oldMaterials);
                }
            }

            if (oldMats != null)
            {
                oldMats.AddRange(allOldMats);
            }

            return obj;
        }

        return null;
    }
    
    private void Initialize()
    {
        foreach (Transform t in mObjects)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }

        // Shuffles all character entries by sorting on a random key, then starts from a random
        // index, so both the picks and their order vary from run to run.
        List<GSCharacter> data = new List<GSCharacter>(GSStaticData<GSCharacter>.data.Values);
        data = data.OrderBy(x => Random.value).ToList();
        int dataIndex = Random.Range(0, data.Count);
        // The carousel always has three slots. Update's phase offset of 1/Length spaces them a
        // third of a period apart.
        mObjects = new Transform[3];

        for (int i = 0; i < mObjects.Length; i++)
        {
            mObjects[i] = SetUpCharacter(data, ref dataIndex);
        }

        if (m_SpinsUntilReveal > 0)
        {
            // Built right after the three carousel models, so it continues from the same index.
            // Its original materials are kept in mRevealMaterials.
            mRevealObject = SetUpCharacter(data, ref dataIndex, mRevealMaterials);
        }
    }

    private void UpdateObject(Transform obj, float delta)
    {
        obj.localPosition = new Vector3(m_XCurveScale * m_XCurve.Evaluate(delta),
                                        m_YCurveScale * m_YCurve.Evaluate(delta),
                                        m_ZCurveScale * m_ZCurve.Evaluate(delta));
        // Yaw swings from 15 degrees to -90 degrees across the phase; at phase 0.5 it is -37.5.
        obj.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(15f * Vector3.up),
                                                      Quaternion.Euler(-90f * Vector3.up),
                                                      delta);
        // scaleMod becomes the model's unscaled height: the highest renderer top above the model's
        // origin, divided by its current Y scale.
        float scaleMod = 0f;
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();

        foreach (Renderer renderer in renderers)
        {
            float diff = renderer.bounds.max.y - obj.position.y;
            diff /= obj.localScale.y;

            if (diff > scaleMod)
            {
                scaleMod = diff;
            }
        }

        float calculatedScale = m_MaxScale;
        float maxHeight = 40f;

        // Caps the scaled height at maxHeight. For example, m_MaxScale 8 and scaleMod 6 give 48,
        // so the scale drops to 40 / 6 ≈ 6.67. With scaleMod 0 the scale stays at m_MaxScale.
        if (calculatedScale * scaleMod > maxHeight)
        {
            calculatedScale = maxHeight / scaleMod;
        }

        // The curve value multiplies the capped scale, and 0.1 is the floor, so a curve value of
        // zero never collapses the model.
        obj.localScale = Mathf.Max(calculatedScale * m_ObjectScale.Evaluate(delta), 0.1f) * Vector3.one;
        // The _Delta shader value follows m_BlendInCurve along the phase.
        Material[] materials = Core.Util.GetMaterials(obj.gameObject, true, true);

        foreach (Material mat in materials)
        {
            if (mat.HasProperty("_Delta"))
            {
                mat.SetFloat("_Delta", m_BlendInCurve.Evaluate(delta));
            }
        }
    }

    private void Update()
    {
        // Initialize runs once, on the frame the start delay runs out. With m_StartTimer at zero
        // or less it runs on the first frame.
        if (m_StartTimer > 0f)
        {
            m_StartTimer -= Time.deltaTime;

            if (m_StartTimer > 0f)
            {
                return;
            }
        }

        if (mObjects.Length == 0)
        {
            Initialize();
        }

        // prevTimer lets the loop compare this frame's phase with last frame's to detect a
        // finished lap.
        float prevTimer = mTimer;
        mTimer += Time.deltaTime;

        float objDelta = 1f / mObjects.Length;

        for (int i = 0; i < mObjects.Length; i++)
        {
            // Model i is shifted by (i + 1)/Length - 1. With three models, m_Period 30 and mTimer
            // 15, this gives -0.17, 0.17 and 0.5. Negative values clamp to 0, so model 0 waits at
            // the start until mTimer reaches 20.
            float actualObjTimer = mTimer / m_Period + objDelta * (i + 1) - 1f;
            float plannedDelta = Mathf.Repeat(Mathf.Max(actualObjTimer, 0f), 1f);

            // Once the model has done more than m_SpinsUntilReveal laps, it is held at phase 0.
            if (m_SpinsUntilReveal > 0 && actualObjTimer > m_SpinsUntilReveal)
            {
                plannedDelta = 0f;
            }

            UpdateObject(mObjects[i], plannedDelta);

            Animator anim = mObjects[i].GetComponentInChildren<Animator>();
            if (anim != null)
            {
                float prevObjTimer = prevTimer / m_Period + objDelta * (i + 1) - 1f;
                float prevPlannedDelta = Mathf.Repeat(Mathf.Max(prevObjTimer, 0f), 1f);

                // A drop from above 0.9 to below 0.1 means the phase wrapped, so the model just
                // finished a lap and the Animator's select flag is set.
                if (prevPlannedDelta > 0.9f && plannedDelta < 0.1f)
                {
                    anim.SetBool("select", true);
                }
            }
        }

        // The offset Length/Length - 1 is zero, so this equals the last carousel model's unwrapped
        // phase.
        float actualRevealTimer = mTimer / m_Period + objDelta * mObjects.Length - 1f;
        float revealPlannedDelta = Mathf.Repeat(Mathf.Max(actualRevealTimer, 0f), 1f);
        if (m_SpinsUntilReveal > 0 && actualRevealTimer > m_SpinsUntilReveal)
        {
            // During the first period after the reveal starts, the reveal model moves from phase 0
            // to 0.5. After that it stays at 0.5.
            if (actualRevealTimer > m_SpinsUntilReveal + 1)
            {
                UpdateObject(mRevealObject, 0.5f);
            }
            else
            {
                UpdateObject(mRevealObject, 0.5f * revealPlannedDelta);
            }

            // mRevealTimer is zero only on the first reveal frame, so the buff flag is set once.
            if (Core.Util.Approximately(mRevealTimer, 0f))
            {
                Animator anim = mRevealObject.GetComponentInChildren<Animator>();
                if (anim != null)
				{
					anim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
				}
            }

            mRevealTimer += Time.deltaTime;

            // _RevealDelta ramps from 0 to 1 over m_RevealTime seconds; with m_RevealTime 3, it is
            // 0.5 after 1.5 seconds.
            if (mRevealTimer < m_RevealTime)
            {
                Material[] materials = Core.Util.GetMaterials(mRevealObject.gameObject, true, true);

                foreach (Material mat in materials)
                {
                    if (mat.HasProperty("_RevealDelta"))
                    {
                        mat.SetFloat("_RevealDelta", Mathf.Clamp01(mRevealTimer / m_RevealTime));
                    }
                }
            }
            else if (mRevealMaterials.Count > 0)
            {
                // When the ramp ends, the stashed materials are handed back. Each skinned mesh
                // takes as many from the front of the list as it has slots. The list then empties,
                // so this runs once.
                SkinnedMeshRenderer[] revealMeshes = mRevealObject.GetComponentsInChildren<SkinnedMeshRenderer>();

                foreach (SkinnedMeshRenderer mesh in revealMeshes)
                {
                    mesh.materials = mRevealMaterials.GetRange(0, mesh.materials.Length).ToArray();
                    mRevealMaterials.RemoveRange(0, mesh.materials.Length);
                }
            }
        }
    }
}
