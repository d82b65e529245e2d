/*
 * Unity component whose Start hook is empty, so attaching it adds no behaviour.
 */
using UnityEngine;

public class AnimReplacementTester : MonoBehaviour
{
	void Start ()
	{
		
	}
}
