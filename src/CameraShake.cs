/*
 * Counts up to delay once, then asks the controller for a single camera shake; setting the timer
 * to -1 stops further counting.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    [SerializeField]
    [Tooltip("How long to wait before starting the shake")]
    float delay = 1;
    [SerializeField]
    [Tooltip("How long to shake for...")]
    float duration = 1;
    [SerializeField]
    [Tooltip("Strength of the shake")]
    float strength = 3;

    float timer = 0;
	
    void Start()
    {	
    }

	void Update () {
        if (timer < -Core.Util.EPSILON)
        {
            return;
        }

        timer += Time.deltaTime;

        if (timer >= delay)
        {
            timer = -1;
			// The controller's shake waits for the delay again, so with delay 1 the jitter starts
			// about 2 s after counting began.
			CameraMovementController.Instance().StartShake(strength, duration, delay);
        }
	}
}
