// Stand-in for Unity's serialized scene and prefab data, which are not here: when a component is added,
// each field Unity would serialize that is null gets a blank value (string "", [Serializable] class new,
// GameObject/Component a new child placeholder GameObject named after the field, ScriptableObject
// CreateInstance, other assets a blank one, arrays and lists empty; a sized array of a serialized class
// gets blank elements). A placeholder GameObject adds the
// component that GetComponent<T>()/GetComponentInChildren<T>() asks of it, since the prefab's contents are missing.
// In a scene, the fields of a root's type or of a manager's (a class keeping a static instance of itself)
// hold that one object (LinkSceneRoots).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializationStandIn
    {
        const int MaxDepth = 4;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();

        internal static void FillComponent(Component c, int depth)
        {
            FillFields(c, c.transform, depth);
            FillSizedArrays(c, depth);
        }

        // An array of GameObjects or components that the code sized (e.g. new Image[4]) has each slot
        // filled in the prefab: a slot left null gets a placeholder child, as a null field does.
        static void FillSizedArrays(Component c, int depth)
        {
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                Array array = f.GetValue(c) as Array;
                Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() : null;
                if (array == null || element == null || !(element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element))) continue;
                for (int i = 0; i < array.Length; i++)
                    if (array.GetValue(i) == null) array.SetValue(Blank(element, f.Name + i, c.transform, depth), i);
            }
        }

        // owner: the transform that new child placeholders go under (null: they are templates).
        internal static void FillFields(object target, Transform owner, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.FieldType.IsValueType) continue;
                object value = f.GetValue(target);
                if (value == null)
                {
                    object blank = Blank(f.FieldType, f.Name, owner, depth);
                    if (blank != null) f.SetValue(target, blank);
                }
                else if (value is Array array && IsSerializableClass(f.FieldType.GetElementType()))
                {
                    // Unity leaves no element of a serialized class null: an array the code sized
                    // gets blank elements.
                    for (int i = 0; i < array.Length; i++)
                        if (array.GetValue(i) == null) array.SetValue(Blank(f.FieldType.GetElementType(), f.Name, owner, depth), i);
                }
            }
        }

        static object Blank(Type t, string name, Transform owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    // A manager's (a class keeping a static instance of itself) field holds the live one
                    // when there is one, as in its scene (LinkSceneRoots): a blank would take its place.
                    if (t != typeof(GameObject) && KeepsOwnInstance(t))
                    {
                        Object live = Object.FindObjectOfType(t);
                        if (live != null) return live;
                    }
                    if (depth >= MaxDepth) return null;
                    GameObject go = NewPlaceholder(name, owner, depth + 1);
                    if (t == typeof(GameObject)) return go;
                    return go.AddComponentInternal(t, depth + 1, true);
                }
                if (typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    if (depth >= MaxDepth) return null;
                    ScriptableObject so = ScriptableObject.CreateAt(t, depth + 1);
                    if (so != null) so.name = name;
                    return so;
                }
                if (t.GetConstructor(Type.EmptyTypes) == null) return null;
                Object asset = (Object)Activator.CreateInstance(t);
                asset.name = name;
                return asset;
            }
            if (IsSerializableClass(t) && !t.IsAbstract && depth < MaxDepth)
            {
                ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor == null) return null;
                object o;
                try
                {
                    o = ctor.Invoke(null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                    return null;
                }
                // A panel's parts (a class holding the panel's root, a GameObject field named so, e.g.
                // StoryPopup.Orientation.m_RootGameObject) are made under that root, as its prefab holds them.
                FieldInfo root = SerializedFields(t).Find(f => f.FieldType == typeof(GameObject) && f.Name.Contains("Root"));
                GameObject rootObject = root != null && root.GetValue(o) == null ? Blank(typeof(GameObject), root.Name, owner, depth + 1) as GameObject : null;
                if (rootObject != null) root.SetValue(o, rootObject);
                FillFields(o, rootObject != null ? rootObject.transform : owner, depth + 1);
                return o;
            }
            return null;
        }

        // A scene file references its own objects. In a scene being built, the fields of a one-a-scene
        // type (a root's type, or a class keeping a static instance of itself: a manager) all hold the
        // same object: the root, else the nearest to a root; the blank placeholders made for the other
        // fields go. Runs before the scene's objects wake.
        internal static void LinkSceneRoots(List<GameObject> roots)
        {
            List<KeyValuePair<Component, int>> found = new List<KeyValuePair<Component, int>>();
            foreach (GameObject root in roots)
                foreach (Component c in root.GetComponentsInChildren<Component>(true))
                    if (!(c is Transform)) found.Add(new KeyValuePair<Component, int>(c, Depth(c.transform)));
            found.Sort((a, b) => a.Value.CompareTo(b.Value));

            Dictionary<Type, Component> chosen = new Dictionary<Type, Component>();
            HashSet<GameObject> blanks = new HashSet<GameObject>();
            foreach (KeyValuePair<Component, int> entry in found)
            {
                Component c = entry.Key;
                Type t = c.GetType();
                if (Inside(c.transform, blanks)) continue;
                if (!chosen.ContainsKey(t)) { if (entry.Value == 0 || KeepsOwnInstance(t)) chosen[t] = c; }
                else if (c.gameObject.m_Placeholder) blanks.Add(c.gameObject);
            }
            foreach (KeyValuePair<Component, int> entry in found)
            {
                Component c = entry.Key;
                if (Inside(c.transform, blanks)) continue;
                foreach (FieldInfo f in SerializedFields(c.GetType()))
                {
                    Component target;
                    if (chosen.TryGetValue(f.FieldType, out target) && target != c) f.SetValue(c, target);
                }
            }
            foreach (GameObject blank in blanks) Object.DestroyImmediate(blank);
        }

        static readonly Dictionary<Type, bool> s_KeepsOwnInstance = new Dictionary<Type, bool>();

        static bool KeepsOwnInstance(Type t)
        {
            bool keeps;
            if (s_KeepsOwnInstance.TryGetValue(t, out keeps)) return keeps;
            keeps = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.FieldType == t) keeps = true;
            s_KeepsOwnInstance[t] = keeps;
            return keeps;
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (Transform p = t.parent; p != null; p = p.parent) depth++;
            return depth;
        }

        static bool Inside(Transform t, HashSet<GameObject> blanks)
        {
            for (Transform p = t; p != null; p = p.parent)
                if (blanks.Contains(p.gameObject)) return true;
            return false;
        }

        // A blank GameObject standing for missing prefab or scene content: a child of owner (with a
        // RectTransform under a RectTransform), or a template outside the scene when there is no owner.
        internal static GameObject NewPlaceholder(string name, Transform owner, int depth)
        {
            GameObject go = new GameObject(name);
            go.m_Placeholder = true;
            go.m_PlaceholderDepth = depth;
            if (owner == null) go.m_IsAsset = true;
            else
            {
                // Under a UI object (RectTransform) the prefab's children are UI objects too.
                if (owner is RectTransform) go.ReplaceTransformWithRect();
                go.transform.SetParent(owner, false);
            }
            return go;
        }

        // The placeholder rule: the concrete component type asked of a placeholder is added to it.
        internal static Component AddRequested(GameObject go, Type t)
        {
            if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return null;
            return go.AddComponentInternal(t, go.m_PlaceholderDepth, true);
        }

        // ---- what Unity serializes ----

        // Fields Unity would serialize, on the type and its bases declared outside this assembly
        // (the game's and plug-ins' classes): public or [SerializeField], not static, readonly, const
        // or [NonSerialized], of a type Unity serializes.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (s_Fields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !HasAttribute(f, "SerializeField")) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            s_Fields[type] = list;
            return list;
        }

        static bool HasAttribute(FieldInfo f, string name)
        {
            foreach (CustomAttributeData a in f.CustomAttributes)
                if (a.AttributeType.Name == name || a.AttributeType.Name == name + "Attribute") return true;
            return false;
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        // A [Serializable] class of the game, a plug-in or the engine stand-in (not System's).
        internal static bool IsSerializableClass(Type t)
        {
            if (!t.IsClass || t.IsArray || typeof(Delegate).IsAssignableFrom(t) || typeof(Object).IsAssignableFrom(t)) return false;
            if ((t.Attributes & TypeAttributes.Serializable) == 0) return false;
            string assembly = t.Assembly.GetName().Name;
            return t.Assembly != typeof(object).Assembly && !assembly.StartsWith("System") && !assembly.StartsWith("Microsoft")
                && !assembly.StartsWith("Newtonsoft") && assembly != "netstandard" && assembly != "mscorlib";
        }
    }
}
