/*
 * Static logging wrappers: UI and battle messages each reach the Unity console only while their
 * own flag is on, and LogToScreen forwards text to an optional debug canvas.
 */
using UnityEngine;

public class D  {
    public static bool uiLogginOn = true;
	public static bool battleLoggingOn = true;
	public static IDebugCanvas dcm;

	public static void LogToScreen(string text){
		// With no canvas assigned, on-screen text is dropped.
		if (dcm != null) dcm.addText(text);
	}

	public static void LogUI(string message)
	{
		if (!uiLogginOn) {
			return;
		}
		Debug.Log(message);
	}

	public static void LogWarningUI(string message)
	{
		if (!uiLogginOn) {
			return;
		}
		Debug.LogWarning(message);
	}


	public static void LogErrorUI(string message)
	{
		if (!uiLogginOn) {
			return;
		}
		Debug.LogError(message);
	}

	public static void Log(string message){
		if (!battleLoggingOn) {
			return;
		}

		Debug.Log(message);
	}

	public static void LogWarning(string message){
		if (!battleLoggingOn) {
			return;
		}
		Debug.LogWarning(message);
	}

	public static void LogError(string message){
		if (!battleLoggingOn) {
			return;
		}
		Debug.LogError(message);
	}
}
