using UnityEngine;
using UnityEngine.UI;
using Core;

/// <summary>
/// Holds no state and reacts to nothing.
/// </summary>
public class listItem_GetHeroPiece : MonoBehaviour {
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
