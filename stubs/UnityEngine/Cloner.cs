// Stand-in for Unity's Instantiate: clones the whole GameObject hierarchy and each component's serialized
// field values (Unity's rule: serialized fields are copied, lists/arrays/[Serializable] objects as values,
// references to objects inside the cloned hierarchy point to the clones); the clone then wakes up
// (Awake/OnEnable) if it lands in the scene. Other assets (Material, ScriptableObject, ...) are copied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxValueDepth = 10;

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, List<FieldInfo>> s_StandInFields = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 position, Quaternion rotation)
        {
            // The null check and its message match Unity's Instantiate, which also throws
            // ArgumentException for a null original.
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null) source = sourceComponent.gameObject;
            if (source == null) return CloneAsset(original);

            Dictionary<object, Object> map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, null, map, parent is RectTransform);
            root.name = source.name + "(Clone)";
            // A placeholder instantiated is a prefab's instance: what is asked of it fills as a prefab's
            // content does, from its root.
            if (source.m_PlaceholderDepth > 0)
            {
                foreach (Object o in map.Values)
                {
                    GameObject go = o as GameObject;
                    if ((object)go != null) go.m_PlaceholderDepth = Math.Max(0, go.m_PlaceholderDepth - source.m_PlaceholderDepth);
                }
            }
            foreach (KeyValuePair<object, Object> pair in new List<KeyValuePair<object, Object>>(map))
            {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }

            Transform rt = root.transform;
            if (hasPose)
            {
                if (parent != null) rt.SetParent(parent, false);
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent == null || worldStays)
            {
                rt.position = source.transform.position;
                rt.rotation = source.transform.rotation;
                if (parent != null) rt.SetParent(parent, true);
            }
            else
            {
                rt.SetParent(parent, false);
            }
            if ((object)rt.m_Parent == null) Lifecycle.SetAsset(root, false);
            else root.m_IsAsset = false;   // not a root: the parent decides whether it is in the scene
            return map[original];
        }

        // The clone of one GameObject and its children, built as a template (no messages). Instantiated
        // under a UI object (ui), the placeholders of missing prefab content are UI objects too.
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, Object> map, bool ui)
        {
            GameObject dst = new GameObject(src.name);
            dst.m_IsAsset = true;
            if (parent != null)
            {
                dst.transform.SetParent(parent, false);
                dst.m_IsAsset = false;
            }
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.hideFlags = src.hideFlags;
            dst.m_Placeholder = src.m_Placeholder;
            dst.m_PlaceholderDepth = src.m_PlaceholderDepth;
            map[src] = dst;

            Transform st = src.transform;
            Transform dt = st is RectTransform || (ui && src.m_Placeholder) ? dst.ReplaceTransformWithRect() : dst.transform;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            RectTransform srt = st as RectTransform;
            if (srt != null)
            {
                RectTransform drt = (RectTransform)dt;
                drt.m_AnchorMin = srt.m_AnchorMin;
                drt.m_AnchorMax = srt.m_AnchorMax;
                drt.m_AnchoredPosition = srt.m_AnchoredPosition;
                drt.m_SizeDelta = srt.m_SizeDelta;
                drt.m_Pivot = srt.m_Pivot;
            }
            map[st] = dt;

            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = dst.AddComponentInternal(c.GetType(), -1, false);
                if (copy != null) map[c] = copy;
            }
            foreach (Transform child in st.m_Children.ToArray())
                CloneTree(child.gameObject, dt, map, ui);
            return dst;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, Object> map)
        {
            Behaviour fb = from as Behaviour;
            if (fb != null) ((Behaviour)to).m_Enabled = fb.m_Enabled;
            foreach (FieldInfo f in SerializationStandIn.SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
            foreach (FieldInfo f in StandInFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        // Fields of the engine stand-in's own component and asset classes (U2/U3 types), which hold
        // what Unity serializes for them; the core classes' bookkeeping is left out.
        static List<FieldInfo> StandInFields(Type type)
        {
            List<FieldInfo> list;
            if (s_StandInFields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly || IsCore(t)) continue;
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            }
            s_StandInFields[type] = list;
            return list;
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(ScriptableObject) || t == typeof(GameObject);
        }

        static object CopyValue(object v, Dictionary<object, Object> map, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            // Past MaxValueDepth, nested objects are returned as they are, so the clone and the
            // original share them; Unity's serializer stops at that depth instead and gives the
            // clone no shared instance.
            if (t.IsValueType || v is string || v is Delegate || depth > MaxValueDepth) return v;
            if (t.IsArray)
            {
                Array src = (Array)v;
                if (src.Rank != 1) return src.Clone();
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) dst.Add(CopyValue(item, map, depth + 1));
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return Activator.CreateInstance(t, v);
            if (SerializationStandIn.IsSerializableClass(t) || t.Assembly == typeof(Object).Assembly)
            {
                // Every field is carried over here, including private fields without
                // SerializeField and NonSerialized ones; Unity's Instantiate copies only the
                // fields its serializer keeps.
                object copy = s_MemberwiseClone.Invoke(v, null);
                for (Type level = t; level != null && level != typeof(object); level = level.BaseType)
                {
                    foreach (FieldInfo f in level.GetFields(Declared))
                    {
                        if (f.IsLiteral || f.FieldType.IsValueType) continue;
                        f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                    }
                }
                return copy;
            }
            return v;
        }

        // Instantiate of an asset that is not a GameObject or Component.
        static Object CloneAsset(Object original)
        {
            Object copy = original.ShallowCopy();
            foreach (FieldInfo f in StandInFields(original.GetType()))
                f.SetValue(copy, CopyValue(f.GetValue(original), null, 0));
            foreach (FieldInfo f in SerializationStandIn.SerializedFields(original.GetType()))
                f.SetValue(copy, CopyValue(f.GetValue(original), null, 0));
            copy.name = original.name + "(Clone)";
            return copy;
        }
    }
}
