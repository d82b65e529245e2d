/*
 * Turns the first child Canvas off and on whenever this object is enabled.
 */
using UnityEngine;

public class DumbScriptToFixADumbThing : MonoBehaviour
{
	void OnEnable()
	{
		this.GetComponentInChildren<Canvas>().enabled = false;
		this.GetComponentInChildren<Canvas>().enabled = true;
	}
}
