/*
 * Abstract MonoBehaviour base that every subclass must give a Reset implementation.
 */
using UnityEngine;

public abstract class Singleton : MonoBehaviour {
	

	public abstract void Reset();
}
