// Stand-in for Unity's Renderer family (Renderer, MeshRenderer, SkinnedMeshRenderer, ParticleSystemRenderer) and
// UnityEngine.Rendering.ShadowCastingMode: they hold their materials and flags; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] Vector3 m_BoundsSize = Vector3.zero;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;

        [NonSerialized] System.Collections.Generic.HashSet<Material> m_Owned;

        Material[] Mats => m_Materials ?? (m_Materials = new Material[0]);

        // As Unity does, reading .material/.materials gives this renderer its own copy of each shared material
        // the first time, and the same copies after that.
        Material Own(int i)
        {
            if (m_Owned == null) m_Owned = new System.Collections.Generic.HashSet<Material>();
            Material m = m_Materials[i];
            if (m == null || m_Owned.Contains(m)) return m;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            m_Owned.Add(copy);
            m_Materials = (Material[])m_Materials.Clone(); // never write into an array another renderer may share
            m_Materials[i] = copy;
            return copy;
        }

        /// <summary>This renderer's own material copies, in a new array.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < Mats.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Mats.Clone(); }
            set { materials = value; }
        }

        /// <summary>This renderer's own copy of the first material; a blank one is made when there is none.</summary>
        public Material material
        {
            get
            {
                if (Mats.Length == 0) m_Materials = new Material[1];
                if (m_Materials[0] == null)
                {
                    m_Materials[0] = new Material();
                    if (m_Owned == null) m_Owned = new System.Collections.Generic.HashSet<Material>();
                    m_Owned.Add(m_Materials[0]);
                }
                return Own(0);
            }
            set
            {
                if (Mats.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material sharedMaterial
        {
            get { return Mats.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (Mats.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

        /// <summary>World-space box at the transform's position (size scaled by lossyScale; zero unless set).</summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.Scale(m_BoundsSize, transform.lossyScale)); }
            set { m_BoundsSize = Vector3.Scale(value.size, InverseScale(transform.lossyScale)); }
        }

        static Vector3 InverseScale(Vector3 s) =>
            new Vector3(s.x != 0f ? 1f / s.x : 0f, s.y != 0f ? 1f / s.y : 0f, s.z != 0f ? 1f / s.z : 0f);
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [NonSerialized] Transform m_RootBone;
        [NonSerialized] Transform[] m_Bones;

        public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }
        public Transform[] bones { get { return m_Bones ?? new Transform[0]; } set { m_Bones = value; } }
    }

    public class ParticleSystemRenderer : Renderer { }
}
