using UnityEngine;

/// <summary>
/// A manager component that exists once. Instance finds the one in the loaded scenes or, when there
/// is none, makes a GameObject named after the type that carries it and outlives scene loads.
/// Reset forgets the instance, so the next read finds or makes it again; StartSceneManager.RestartGame
/// resets every Singleton before it destroys their objects.
/// </summary>
public abstract class Singleton<T> : Singleton where T : MonoBehaviour
{
	private static T s_Instance;

	public static T Instance
	{
		get
		{
			// A destroyed instance compares equal to null, so it is looked up again.
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType<T>();
				if (s_Instance == null)
				{
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					s_Instance = go.AddComponent<T>();
				}
			}
			return s_Instance;
		}
	}

	public override void Reset()
	{
		s_Instance = null;
	}
}
