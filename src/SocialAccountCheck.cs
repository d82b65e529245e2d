using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The root of the SocialAccountCheck scene, where StartSceneManager sends the player before the
/// first downloads: the device's social account (Google Play Games) is signed in through
/// SocialManager, unless the dev start turned social linking off (DevCheats.ignoreSocialLinks).
/// Signed in or not, the check-in is then done (SocialManager.userCheckinDone) and the start scene
/// goes on.
/// </summary>
public class SocialAccountCheck : MonoBehaviour
{
	IEnumerator Start()
	{
		if (!DevCheats.ignoreSocialLinks)
		{
			bool answered = false;
			SocialManager.Instance.Authenticate(success =>
			{
				Debug.Log("SocialAccountCheck: signed in: " + success);
				answered = true;
			});
			while (!answered)
			{
				yield return null;
			}
		}
		SocialManager.Instance.userCheckinDone = true;
		SceneManager.LoadScene("StartScene");
	}
}
