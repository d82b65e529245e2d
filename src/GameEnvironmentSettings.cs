using UnityEngine;

// stashes settings that are comming from command line arguments or rnvironment definitions
public class GameEnvironmentSettings : ScriptableObject
{
	public string endpoint_type = string.Empty;
	public int buildNum;

	/// <summary>
	/// Only logs for now; the fields above keep their serialized defaults.
	/// </summary>
	public static void setup_from_cmdline()
	{
        Debug.Log("setup_from_cmdline()");
	}
}
