/*
 * Spawned effect that carries its own spawn settings (cast side, attach child name, start delay,
 * flip and layer flags) and destroys its GameObject ttl seconds after Start.
 */
using System.Collections;
using UnityEngine;

public class ActionBasicAddon : MonoBehaviour {
    public enum CastOn {
        Character,
        Target
    }

    public CastOn castOn;
	public float ttl = 10.0f;
	public string attachTo = "";
	public float startDelay = 0.0f;
    public bool flipIfCharFlipped = false;
    public bool inheritLayer = false;

	private ParticleSystem ps;

	void Start () {
		StartCoroutine(killAfterTTL());

		ps = GetComponent<ParticleSystem>();
	}

	public void startParticleSystem() {
		
	}
	
	private IEnumerator killAfterTTL () {
		yield return new WaitForSeconds(ttl);
		Destroy (gameObject);
	}
}
