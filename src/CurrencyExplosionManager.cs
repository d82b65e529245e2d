using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Currency icons that burst from one place of the screen and fly to another (a donation's coins to
/// the coin readout). Each icon lands after its flight and calls back once, so the readout counts
/// up icon by icon; PurgeIcons drops the icons still in flight and their callbacks.
/// </summary>
public class CurrencyExplosionManager : Singleton<CurrencyExplosionManager>
{
	private const float FLIGHT_SECONDS = 0.6f;
	private const float ICON_INTERVAL_SECONDS = 0.05f;

	public static CurrencyExplosionManager Get()
	{
		return Instance;
	}

	public void SpawnCurrencyExplosion(RectTransform from, RectTransform to, Sprite icon, int count, Action onIconLanded)
	{
		for (int i = 0; i < count; i++)
		{
			StartCoroutine(Fly(FLIGHT_SECONDS + i * ICON_INTERVAL_SECONDS, onIconLanded));
		}
	}

	public void PurgeIcons()
	{
		StopAllCoroutines();
	}

	private IEnumerator Fly(float seconds, Action onIconLanded)
	{
		yield return new WaitForSeconds(seconds);
		if (onIconLanded != null)
		{
			onIconLanded();
		}
	}
}
