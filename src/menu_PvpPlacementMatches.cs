/*
 * Turns on one checkmark per completed placement match and passes each checkmark from the last
 * shown index onward to TweenTrophy.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ServerObjects;

public partial class menu_PvpPlacementMatches : MonoBehaviour
{
	[SerializeField] private Image[] Checkmarks;

	public void Setup(int progress, int lastShowProgress)
	{
		for(int i = 0; i < Checkmarks.Length; i++)
		{
			// With progress 2, checkmarks 0 and 1 show.
			Checkmarks[i].gameObject.SetActive(progress-1 >= i);

			if(i >= lastShowProgress)
			{
				TweenTrophy(Checkmarks[i]);
			}
		}
	}
}
