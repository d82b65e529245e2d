/*
 * Plays the named audio event once on start; an empty name plays nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Core.UI;

public class PlaySFX : MonoBehaviour 
{
	public string audioEvent = string.Empty;

	void Start()
	{
		if (audioEvent != string.Empty)
			Singleton<AudioManager>.Instance.PlaySoundAndForget(audioEvent, false);
	}
}
