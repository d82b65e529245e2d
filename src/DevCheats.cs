using UnityEngine;

/// <summary>
/// Static developer switches read by combat code; defaults leave combat unchanged.
/// </summary>
public class DevCheats
{
	/// <summary>
	/// Sets the enemy team to be 1/4 as powerful as it usually is.
	/// </summary>
	public static bool devEasyCombat = false;
	/// <summary>
	/// Sets the enemy team to be 500% more powerful.
	/// </summary>
	public static bool devHardCombat = false;
	
	/// <summary>
	/// Sets the hero' team HP to high.
	/// </summary>
	public static bool devToughHeroes = false;
	/// <summary>
	/// Sets the enemy teams' hp to high.
	/// </summary>
	public static bool devToughEnemies = false;
	
	/// <summary>
	/// Boosts the hero team's power large amounts
	/// </summary>
	public static bool devFriendlyHeroes = false;
	/// <summary>
	/// How big of a boost in power the friendly mode gets.
	/// </summary>
	public static int devFriendBoost;
	
	/// <summary>
	/// Ignore the interaction chart when executing combat calculations
	/// </summary>
	public static bool ignoreSocialLinks = false;
}
