// Stand-in for Unity's script lifecycle: messages called by name through reflection (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy), activation changes, and Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        // Components whose type has Start, Update or LateUpdate, in the order they were added.
        static readonly List<Component> s_Updatables = new List<Component>();

        struct PendingDestroy { public Object obj; public double time; }
        static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

        // The parameterless method of that name on the type or a base (any access), or null.
        internal static MethodInfo Find(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo m;
            if (byName.TryGetValue(name, out m)) return m;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            byName[name] = m;
            return m;
        }

        // Calls the message if the target has it; an exception is logged and the caller goes on.
        internal static object Call(object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        // SendMessage: a method of that name taking nothing, or one parameter that accepts the value.
        internal static bool SendTo(Component c, string name, object value)
        {
            for (Type t = c.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0) args = null;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) args = new object[] { value };
                    else continue;
                    try
                    {
                        m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, c);
                    }
                    return true;
                }
            }
            return false;
        }

        internal static bool IsRunning(GameObject go)
        {
            return go != null && go.IsLive && go.ActiveChain;
        }

        static bool IsEnabled(Component c)
        {
            Behaviour b = c as Behaviour;
            return b == null || b.m_Enabled;
        }

        internal static void Register(Component c)
        {
            Type t = c.GetType();
            if (Find(t, "Start") != null || Find(t, "Update") != null || Find(t, "LateUpdate") != null)
                s_Updatables.Add(c);
        }

        // Awake (once) and OnEnable for a component of a running GameObject.
        internal static void Activate(Component c)
        {
            GameObject go = c.m_GameObject;
            if (c.m_Destroyed || !IsRunning(go)) return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, "Awake");
            }
            if (!c.m_Destroyed && IsEnabled(c) && !c.m_EnableNotified && IsRunning(go))
            {
                c.m_EnableNotified = true;
                Call(c, "OnEnable");
            }
        }

        static void ActivateObject(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!IsRunning(go)) return;
                Activate(c);
            }
        }

        static void DeactivateObject(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_EnableNotified)
                {
                    c.m_EnableNotified = false;
                    Call(c, "OnDisable");
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) CoroutineRunner.StopAll(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_Awoken || b.m_Destroyed || !IsRunning(b.m_GameObject)) return;
            if (b.m_Enabled && !b.m_EnableNotified)
            {
                b.m_EnableNotified = true;
                Call(b, "OnEnable");
            }
            else if (!b.m_Enabled && b.m_EnableNotified)
            {
                b.m_EnableNotified = false;
                Call(b, "OnDisable");
            }
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform child in t.m_Children) Collect(child, list);
        }

        // Runs a change (SetActive, SetParent, a template going live) and then sends Awake/OnEnable to
        // the objects that started running and OnDisable to those that stopped.
        internal static void ChangeHierarchy(GameObject root, Action change)
        {
            ChangeHierarchy(new List<GameObject> { root }, change);
        }

        internal static void ChangeHierarchy(List<GameObject> roots, Action change)
        {
            List<GameObject> nodes = new List<GameObject>();
            foreach (GameObject root in roots) Collect(root.transform, nodes);
            bool[] before = new bool[nodes.Count];
            for (int i = 0; i < nodes.Count; i++) before[i] = IsRunning(nodes[i]);
            change();
            for (int i = 0; i < nodes.Count; i++)
            {
                GameObject go = nodes[i];
                if (go.m_Destroyed) continue;
                bool now = IsRunning(go);
                if (!before[i] && now) ActivateObject(go);
                else if (before[i] && !now) DeactivateObject(go);
            }
        }

        // A template root going live (clones, scene roots) or back.
        internal static void SetAsset(GameObject root, bool isAsset)
        {
            if (root.m_IsAsset == isAsset) return;
            ChangeHierarchy(root, () => root.m_IsAsset = isAsset);
        }

        // Template roots going live together (a scene's roots): all are in the scene before any Awake.
        internal static void GoLive(List<GameObject> roots)
        {
            ChangeHierarchy(roots, () => { foreach (GameObject root in roots) root.m_IsAsset = false; });
        }

        // ---- the frame's phases ----

        static bool Ready(Component c)
        {
            return !c.m_Destroyed && c.m_EnableNotified && IsRunning(c.m_GameObject);
        }

        static void DoStart(Component c)
        {
            c.m_Started = true;
            object r = Call(c, "Start");
            IEnumerator routine = r as IEnumerator;
            MonoBehaviour mb = c as MonoBehaviour;
            if (routine != null && mb != null) mb.StartCoroutine(routine);
        }

        static Component[] Snapshot()
        {
            s_Updatables.RemoveAll(c => c.m_Destroyed);
            return s_Updatables.ToArray();
        }

        internal static void RunStarts()
        {
            foreach (Component c in Snapshot())
                if (!c.m_Started && Ready(c)) DoStart(c);
        }

        internal static void RunUpdates()
        {
            foreach (Component c in Snapshot())
            {
                if (!Ready(c)) continue;
                if (!c.m_Started)
                {
                    DoStart(c);
                    if (!Ready(c)) continue;
                }
                Call(c, "Update");
            }
        }

        internal static void RunLateUpdates()
        {
            foreach (Component c in Snapshot())
                if (c.m_Started && Ready(c)) Call(c, "LateUpdate");
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_PendingDestroys.Add(new PendingDestroy { obj = obj, time = Time.s_Time + Math.Max(0f, t) });
        }

        // At the end of the frame: the objects whose time has come.
        internal static void ProcessDestroys()
        {
            if (s_PendingDestroys.Count == 0) return;
            List<PendingDestroy> due = new List<PendingDestroy>();
            s_PendingDestroys.RemoveAll(p =>
            {
                if (p.time <= Time.s_Time + 1e-6) { due.Add(p); return true; }
                return false;
            });
            foreach (PendingDestroy p in due) DestroyNow(p.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            Component c = obj as Component;
            if (c != null) { DestroyComponent(c); return; }
            if (obj is ScriptableObject)
            {
                Call(obj, "OnDisable");
                Call(obj, "OnDestroy");
            }
            obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> nodes = new List<GameObject>();
            Collect(root.transform, nodes);
            foreach (GameObject go in nodes)
                if (IsRunning(go)) DeactivateObject(go);
            foreach (GameObject go in nodes)
                foreach (Component c in go.m_Components.ToArray())
                    if (c.m_Awoken && !c.m_Destroyed) Call(c, "OnDestroy");
            Transform rt = root.transform;
            if ((object)rt.m_Parent != null) rt.m_Parent.m_Children.Remove(rt);
            rt.m_Parent = null;
            foreach (GameObject go in nodes)
            {
                foreach (Component c in go.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        CoroutineRunner.StopAll(mb);
                        Invokes.Cancel(mb, null);
                    }
                    c.m_Destroyed = true;
                }
                go.m_Destroyed = true;
            }
            GameObject.s_All.RemoveAll(g => g.m_Destroyed);
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            if (c.m_EnableNotified)
            {
                c.m_EnableNotified = false;
                Call(c, "OnDisable");
            }
            if (c.m_Awoken) Call(c, "OnDestroy");
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                CoroutineRunner.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
            if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // PlayerLoop.Reset: every object destroyed (messages sent), then all state dropped.
        internal static void DestroyAll()
        {
            for (int round = 0; round < 3 && GameObject.s_All.Count > 0; round++)
            {
                foreach (GameObject go in GameObject.s_All.ToArray())
                    if (!go.m_Destroyed && (object)go.transform.m_Parent == null) DestroyNow(go);
            }
            GameObject.s_All.Clear();
            s_Updatables.Clear();
            s_PendingDestroys.Clear();
        }
    }
}
