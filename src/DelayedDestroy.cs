/*
 * Destroys its own GameObject ttl seconds after Start, one second by default.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedDestroy : MonoBehaviour
{
    public float ttl = 1;

    void Start()
    {
        StartCoroutine(killAfterTTL());
    }

    private IEnumerator killAfterTTL()
    {
        yield return new WaitForSeconds(ttl);
        Destroy(gameObject);
    }
}
