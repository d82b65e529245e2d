// Stand-in for Unity's Collider family (Collider, CapsuleCollider, BoxCollider, SphereCollider): hold their shape
// values; bounds is the world box of that shape (axis-aligned, scaled by lossyScale). No physics runs.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The shape's local center and size; a plain Collider is a point.</summary>
        internal virtual void LocalShape(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
        }

        /// <summary>
        /// Ignores enabled and the GameObject's active state, while Unity gives an empty box for a
        /// disabled collider or an inactive object.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3 c, s;
                LocalShape(out c, out s);
                Transform t = transform;
                Vector3 scale = t.lossyScale;
                Vector3 half = Vector3.Scale(s * 0.5f, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                // The world box around the rotated local box.
                Vector3 ax = t.rotation * new Vector3(half.x, 0f, 0f);
                Vector3 ay = t.rotation * new Vector3(0f, half.y, 0f);
                Vector3 az = t.rotation * new Vector3(0f, 0f, half.z);
                Vector3 ext = new Vector3(
                    Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                    Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                    Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(t.TransformPoint(c), ext * 2f);
            }
        }

        /// <summary>
        /// Clamps into the world box rather than onto the shape, so spheres, capsules and rotated
        /// boxes give other points than in Unity, which returns the nearest point on the collider.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        /// <summary>The axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override void LocalShape(out Vector3 center, out Vector3 size)
        {
            center = m_Center;
            float d = m_Radius * 2f, len = Math.Max(m_Height, d);
            size = new Vector3(d, d, d);
            size[Mathf.Clamp(m_Direction, 0, 2)] = len;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override void LocalShape(out Vector3 center, out Vector3 size)
        {
            center = m_Center;
            size = m_Size;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override void LocalShape(out Vector3 center, out Vector3 size)
        {
            center = m_Center;
            size = Vector3.one * (m_Radius * 2f);
        }
    }
}
