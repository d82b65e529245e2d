/*
 * Triggers a camera shake with the configured strength, duration and delay when StartShake is
 * called.
 */
using UnityEngine;
using Core;

public class BossWalkBehaviour : MonoBehaviour
{
	public float mDelay = 1;
	public float mDuration = 1;
	public float mStrength = 3;

	public void StartShake()
	{
		CameraMovementController.Instance().StartShake(mStrength, mDuration, mDelay);
	}
}
