/*
 * Moves a projectile along an arc from a start point to an end point over a fixed travel time,
 * turning it to face its direction of motion. Nothing moves until setup stores the path and resets
 * the timer. impact destroys the listed effect objects, stops the listed particle systems and
 * destroys the projectile ttlAfterImpact seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class ActionProjectile : MonoBehaviour
{
    public float ttlAfterImpact;
    public GameObject[] destroyOnImpact;
    public ParticleSystem[] stopParticlesOnImpact;

    private float travelTime;
    private float projectileArc;

    private Vector3 startPosition = Vector3.zero;
    private Vector3 endPosition = Vector3.zero;
    private float timer = -1;

    private void Update()
    {
        // A negative timer means setup has not run; once timer reaches travelTime the projectile
        // stays where the last step put it.
        if (timer < 0)
            return;
        else if (timer >= travelTime)
            return;

        timer += Time.deltaTime;
        // Example: travelTime 2 and timer 0.5 give t = 0.25; the clamp puts the last step exactly
        // on the end point.
        Vector3 newPos = Util.LerpArc2(startPosition, endPosition, projectileArc, Mathf.Clamp01(timer / travelTime));
        Vector3 movement = newPos - transform.position;
        // Skips near-zero steps, which would hand LookRotation a zero direction.
        if (movement.magnitude > Util.EPSILON)
        {
            transform.rotation = Quaternion.LookRotation(movement.normalized);
            transform.position = newPos;
        }
    }

    public void setup(Vector3 start, Vector3 end, float arc, float time)
    {
        startPosition = start;
        endPosition = end;
        projectileArc = arc;
        travelTime = time;

        transform.position = startPosition;
        // Faces the projectile along the first frame's step of the arc before any Update runs.
        for (int i = 1; Util.FramesToSeconds(i) <= 1.0f; ++i)
        {
            Vector3 newPos = Util.LerpArc2(startPosition, endPosition, projectileArc, Mathf.Clamp01(Util.FramesToSeconds(1) / travelTime));
            Vector3 movement = newPos - startPosition;
            if (movement.magnitude > Util.EPSILON)
            {
                transform.rotation = Quaternion.LookRotation(movement.normalized);
                break;
            }
        }

        timer = 0;
    }

    public void impact()
    {
        StartCoroutine(killAfterTTL());

        if (destroyOnImpact != null)
        {
            foreach (GameObject destroyOnImpactAddon in destroyOnImpact)
            {
                if (destroyOnImpactAddon != null)
                    Destroy(destroyOnImpactAddon.gameObject);
            }
        }

        foreach (ParticleSystem stopParticlesOnImpactAddon in stopParticlesOnImpact)
        {
            if (stopParticlesOnImpactAddon != null)
                stopParticlesOnImpactAddon.Stop(true);
        }
    }

    private IEnumerator killAfterTTL()
    {
        yield return new WaitForSeconds(ttlAfterImpact);
        Destroy(gameObject);
    }
}
