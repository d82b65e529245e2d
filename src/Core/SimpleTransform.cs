using UnityEngine;

namespace Core
{
	/// <summary>
	/// A world position and rotation held apart from any Transform (camera poses to blend between),
	/// with blending and mirror reflections.
	/// </summary>
	public class SimpleTransform
	{
		private Vector3 m_Position;
		private Quaternion m_Rotation;

		public SimpleTransform(Transform transform)
		{
			m_Position = transform.position;
			m_Rotation = transform.rotation;
		}

		public SimpleTransform(Vector3 position, Quaternion rotation)
		{
			m_Position = position;
			m_Rotation = rotation;
		}

		public Vector3 GetPosition()
		{
			return m_Position;
		}

		public Quaternion GetRotation()
		{
			return m_Rotation;
		}

		public void SetRotation(Quaternion rotation)
		{
			m_Rotation = rotation;
		}

		/// <summary>
		/// Puts the transform at this position and rotation.
		/// </summary>
		public void SetTransform(Transform transform)
		{
			transform.position = m_Position;
			transform.rotation = m_Rotation;
		}

		public static SimpleTransform Lerp(SimpleTransform from, SimpleTransform to, float t)
		{
			return new SimpleTransform(Vector3.Lerp(from.m_Position, to.m_Position, t), Quaternion.Slerp(from.m_Rotation, to.m_Rotation, t));
		}

		/// <summary>
		/// Mirrors across the vertical plane through a line on the ground (x, z), as Util.Vector3To2
		/// gives it.
		/// </summary>
		public static SimpleTransform Reflect2D(SimpleTransform transform, Ray2D line)
		{
			Vector3 point = new Vector3(line.origin.x, 0f, line.origin.y);
			Vector3 normal = new Vector3(-line.direction.y, 0f, line.direction.x);
			return FudgedReflect3D(transform, point, normal);
		}

		/// <summary>
		/// Mirrors across the plane through point with the given normal. A true reflection of a
		/// rotation would turn it left-handed, so the rotation is rebuilt from the reflected forward
		/// and up directions instead.
		/// </summary>
		public static SimpleTransform FudgedReflect3D(SimpleTransform transform, Vector3 point, Vector3 normal)
		{
			normal = normal.normalized;
			Vector3 position = point + Reflect(transform.m_Position - point, normal);
			Vector3 forward = Reflect(transform.m_Rotation * Vector3.forward, normal);
			Vector3 up = Reflect(transform.m_Rotation * Vector3.up, normal);
			return new SimpleTransform(position, Quaternion.LookRotation(forward, up));
		}

		private static Vector3 Reflect(Vector3 v, Vector3 normal)
		{
			return v - 2f * Vector3.Dot(v, normal) * normal;
		}
	}
}
