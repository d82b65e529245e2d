/*
 * Spins the object about a local axis at rotationSpeed degrees per second, independent of frame
 * rate through deltaTime.
 */
using UnityEngine;
using DG.Tweening;

public class ContinuousSpin : MonoBehaviour {

	public Vector3 rotationAxis = Vector3.forward;
	public float rotationSpeed = 5.0f;
	private Tweener t;

	// Update is called once per frame
	void Update () {
		transform.localRotation = transform.localRotation * Quaternion.AngleAxis(rotationSpeed * Time.deltaTime, rotationAxis.normalized);
	}
}
