/*
 * A component whose only method, Start, is empty.
 */
using UnityEngine;

public class HeadMarker : MonoBehaviour
{
	private void Start() {
	}
}
