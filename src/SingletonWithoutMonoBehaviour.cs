/*
 * Creates one shared instance of T lazily, on the first read of Instance, and returns that same
 * object afterwards.
 */
using UnityEngine;

public class SingletonWithoutMonoBehaviour<T> where T : new(){

    private static T instance;

    protected virtual void Init(){
		
	}

	public static T Instance {
		get{
			if (instance == null) {
				instance = new T ();
			}
			return instance;
		}
	}
}
