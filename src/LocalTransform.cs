using UnityEngine;

/// <summary>
/// A position and rotation relative to a parent: one unit's place in a formation.
/// </summary>
[System.Serializable]
public class LocalTransform
{
	public Vector3 mPosition = Vector3.zero;
	public Quaternion mRotation = Quaternion.identity;

	public LocalTransform()
	{
	}

	public LocalTransform(Vector3 position, Quaternion rotation)
	{
		mPosition = position;
		mRotation = rotation;
	}
}
