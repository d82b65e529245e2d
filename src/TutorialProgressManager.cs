using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the tutorial's progress: each intro step played is recorded (analytics), and the end of
/// the tutorial gives the player the keys that mark it done: every intro checkpoint key, GSProperties
/// "final tutorial checkpoint key" and IntroTutorialManager.KEY_TUTORIAL_END_1 (after the dev start without the intro,
/// the conditional tutorials' keys too). The keys are sent
/// to the server and held by the player at once, as IntroTutorialManager.GiveCheckpointKey does.
/// </summary>
public static class TutorialProgressManager
{
	public const string FINAL_CHECKPOINT_KEY_PROPERTY = "final tutorial checkpoint key";

	public static void tutorialStepCompleted(string stepId, string stepType)
	{
		Singleton<AnalyticsManager>.Instance.AddEvent(new TrackingEvent("tutorial_step_completed", "step", stepId, "type", stepType));
	}

	/// <summary>
	/// Gives the tutorial's keys that the player lacks (none again once he holds them all).
	/// </summary>
	public static void tutorialCompleted()
	{
		LocalUser user = BlitzHelper.currentUser;
		// The dev start without the intro skips the conditional tutorials too: their keys.
		if (PlayerPrefs.GetInt("devStart_doIntro", 1) == 0)
		{
			foreach (IntroTutorialManager.ConditionalTutType type in System.Enum.GetValues(typeof(IntroTutorialManager.ConditionalTutType)))
			{
				IntroTutorialManager.AddTutorialKey(type);
			}
		}
		List<int> tutorialKeys = new List<int>(IntroTutorialManager.checkpointKeys.Values);
		tutorialKeys.Add(GSProperties.ByIdAsInt(FINAL_CHECKPOINT_KEY_PROPERTY));
		tutorialKeys.Add(IntroTutorialManager.KEY_TUTORIAL_END_1);

		List<int> missing = new List<int>();
		foreach (int key in tutorialKeys)
		{
			if (key > 0 && !user.HasKey(key) && !missing.Contains(key))
			{
				missing.Add(key);
			}
		}
		Debug.Log("TutorialProgressManager: tutorial completed, " + missing.Count + " keys given");
		if (missing.Count == 0)
		{
			return;
		}
		ServerManager.Instance.SendMSG_addKeys(missing.ToArray(), true);
		foreach (int key in missing)
		{
			user.keys[key] = 1;
		}
		Singleton<AnalyticsManager>.Instance.AddEvent(new TrackingEvent("tutorial_completed", "keys", missing.Count));
	}
}
