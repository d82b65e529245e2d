using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's timing log: named timers whose elapsed time is logged when they end. Its object
/// outlives scene loads and game restarts. The log server address given to initAndSetAutoInit is
/// kept but not contacted.
/// </summary>
public class ELog : MonoBehaviour
{
	private static ELog s_Instance;
	private static string s_LogUrl;
	private static readonly Dictionary<string, float> s_Timers = new Dictionary<string, float>();

	/// <summary>
	/// Makes the ELog object, once, and keeps the log server address.
	/// </summary>
	public static void initAndSetAutoInit(string logUrl)
	{
		s_LogUrl = logUrl;
		if (s_Instance == null)
		{
			GameObject go = new GameObject("ELog");
			DontDestroyOnLoad(go);
			s_Instance = go.AddComponent<ELog>();
		}
	}

	public static void startTimer(string name)
	{
		s_Timers[name] = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Logs the seconds since startTimer of the same name; a timer never started is ignored.
	/// </summary>
	public static void endTimer(string name)
	{
		float start;
		if (s_Timers.TryGetValue(name, out start))
		{
			s_Timers.Remove(name);
			Debug.Log("ELog: " + name + " took " + (Time.realtimeSinceStartup - start).ToString("F2") + " s");
		}
	}
}
