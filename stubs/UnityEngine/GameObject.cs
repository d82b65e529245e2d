// Stand-in for Unity's GameObject: a named object holding components (the first is its Transform),
// SetActive/activeSelf/activeInHierarchy with the Awake/OnEnable/OnDisable messages, GetComponent*,
// AddComponent (RequireComponent honoured, serialized fields blanked), SendMessage, tags, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject made (live ones, and templates such as Resources/AssetBundle placeholders),
        // in creation order; destroyed ones are dropped.
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;            // as a root: a template outside any scene (no messages, not found)
        internal bool m_Placeholder;        // serialization stand-in: adds the components asked of it
        internal int m_PlaceholderDepth;    // fill depth for the components it adds
        internal bool m_DontDestroyOnLoad;
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            s_All.Add(this);
            if (components != null)
                foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is accepted as a layer here; Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get { return m_Layer; } set { m_Layer = value; } }

        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag simply tests equality; Unity raises
        /// an error for a tag not defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }

        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy { get { return IsLive && ActiveChain; } }

        // Active self and every parent active (whether or not in a scene).
        internal bool ActiveChain
        {
            get
            {
                for (Transform t = transform; (object)t != null; t = t.m_Parent)
                    if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        // In a scene: not destroyed and its root is not a template.
        internal bool IsLive
        {
            get { return !m_Destroyed && !transform.Root.gameObject.m_IsAsset; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            Lifecycle.ChangeHierarchy(this, () => m_ActiveSelf = value);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponentInternal(componentType, 0, true);
        }

        // fillDepth < 0: no blank filling (clones); requirements: add [RequireComponent] types first.
        internal Component AddComponentInternal(Type type, int fillDepth, bool requirements)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) return ReplaceTransformWithRect();
                return transform;
            }
            if (requirements)
            {
                foreach (Type required in RequiredComponents(type))
                {
                    if (FindComponent(required) == null && !required.IsAbstract && !required.IsInterface)
                        AddComponentInternal(required, fillDepth, true);
                }
            }
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            c.m_GameObject = this;
            m_Components.Add(c);
            Lifecycle.Register(c);
            if (fillDepth >= 0) SerializationStandIn.FillComponent(c, fillDepth);
            if (Lifecycle.IsRunning(this)) Lifecycle.Activate(c);
            return c;
        }

        static readonly Dictionary<Type, List<Type>> s_Required = new Dictionary<Type, List<Type>>();

        // The types named by [RequireComponent] on the type and its bases (read by reflection).
        static List<Type> RequiredComponents(Type type)
        {
            List<Type> list;
            if (s_Required.TryGetValue(type, out list)) return list;
            list = new List<Type>();
            foreach (object a in type.GetCustomAttributes(true))
            {
                if (a.GetType().Name != "RequireComponent") continue;
                foreach (FieldInfo f in a.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == typeof(Type) && f.GetValue(a) != null && !list.Contains((Type)f.GetValue(a))) list.Add((Type)f.GetValue(a));
                foreach (PropertyInfo p in a.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.PropertyType == typeof(Type) && p.GetIndexParameters().Length == 0 && p.GetValue(a) != null && !list.Contains((Type)p.GetValue(a))) list.Add((Type)p.GetValue(a));
            }
            s_Required[type] = list;
            return list;
        }

        internal RectTransform ReplaceTransformWithRect()
        {
            Transform old = transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            m_Components[0] = rt;
            rt.localPosition = old.m_LocalPosition;
            old.m_Destroyed = true;
            return rt;
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        // GetComponent with the placeholder rule: a placeholder adds the concrete component asked of it.
        internal Component FindOrPlaceholder(Type type)
        {
            Component c = FindComponent(type);
            if (c == null && m_Placeholder) c = SerializationStandIn.AddRequested(this, type);
            return c;
        }

        public T GetComponent<T>()
        {
            Component c = FindOrPlaceholder(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            return FindOrPlaceholder(type);
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = FindInChildren(transform, typeof(T), includeInactive);
            if (c == null && m_Placeholder) c = SerializationStandIn.AddRequested(this, typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInChildren(Type type)
        {
            Component c = FindInChildren(transform, type, false);
            if (c == null && m_Placeholder) c = SerializationStandIn.AddRequested(this, type);
            return c;
        }

        static Component FindInChildren(Transform t, Type type, bool includeInactive)
        {
            GameObject go = t.gameObject;
            if (!includeInactive && !go.ActiveChain) return null;
            Component c = go.FindComponent(type);
            if (c != null) return c;
            foreach (Transform child in t.m_Children.ToArray())
            {
                c = FindInChildren(child, type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(transform, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
        {
            GameObject go = t.gameObject;
            if (!includeInactive && !go.ActiveChain) return;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
            foreach (Transform child in t.m_Children.ToArray()) CollectInChildren(child, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                if (!t.gameObject.ActiveChain) continue;
                Component c = t.gameObject.FindComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.ActiveChain) continue;
                foreach (Component c in t.gameObject.m_Components)
                    if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        // ---- messages ----

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_Components.ToArray())
                {
                    if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                    if (Lifecycle.SendTo(c, methodName, value)) received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- static ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // The leading slash is dropped, so "/Name" finds any active object with that name,
            // including a child; in Unity a leading slash limits the search to root objects.
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject go in s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (slash < 0)
                {
                    if (go.name == path) return go;
                }
                else if ((object)go.transform.m_Parent == null && go.name == path.Substring(0, slash))
                {
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Only a MeshRenderer is added here; Unity's CreatePrimitive also adds a MeshFilter
            // with the primitive's mesh and a matching collider.
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }
}
