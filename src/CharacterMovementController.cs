using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves a group of units (the party, an enemy group) as one: the units stand under it in their
/// formation, and it walks at SPEED.
/// </summary>
public class CharacterMovementController : MonoBehaviour
{
	/// <summary>
	/// Walking speed, in units a second.
	/// </summary>
	public static readonly float SPEED = 4f;

	/// <summary>
	/// Walks to position facing rotation; returns the time it takes (0 when it is there already).
	/// </summary>
	public float MoveTo(Vector3 position, Quaternion rotation)
	{
		float duration = Vector3.Distance(transform.position, position) / SPEED;
		transform.rotation = rotation;
		if (duration <= Core.Util.EPSILON)
		{
			transform.position = position;
			return 0f;
		}
		transform.DOMove(position, duration).SetEase(Ease.Linear);
		return duration;
	}
}
