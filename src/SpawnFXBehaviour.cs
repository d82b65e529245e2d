using UnityEngine;

public class SpawnFXBehaviour : MonoBehaviour
{
    /// <summary>
    /// What FX prefab we use.
    /// </summary>
    public GameObject m_FXPrefab;

    /// <summary>
    /// How long (in seconds) to wait until we spawn the FX. If you use negative values, we don't spawn any FX. This way you can use Animations to trigger FX.
    /// </summary>
    public float m_DelayTimer = -1.0f;

    /// <summary>
    /// A positional offset we spawn the FX with.
    /// </summary>
    public Vector3 m_Offset = Vector3.zero;

    /// <summary>
    /// Internal timer, we set it to <see cref="m_DelayTimer"/> and then count down.
    /// </summary>
    float m_Time = -1.0f;

    public void PlayFX()
    {
        GameObject go = GameObject.Instantiate(m_FXPrefab);
        go.transform.position = transform.position + m_Offset;
        // The instance is destroyed after the lifetime computed from itself.
        float lifetime = GameUtil.CalculateEffectLifetime(go);
        GameObject.Destroy(go, lifetime);
    }

    /// <summary>
    /// Each enable restarts the countdown. A negative delay spawns nothing, and Update then never
    /// counts.
    /// </summary>
    void OnEnable()
    {
        m_Time = m_DelayTimer;
    }

    // Update is called once per frame
    void Update()
    {
        // Once the delay has elapsed, the negative timer stops further spawns until the next
        // enable.
        if (m_Time < 0.0f) return;

        // Time.deltaTime is scaled time, so slow motion stretches the delay. A delay of 0 plays on
        // the first Update.
        m_Time -= Time.deltaTime;
        if (m_Time < 0.0f)
        {
            PlayFX();
        }
    }
}
