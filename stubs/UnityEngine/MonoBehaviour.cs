// Stand-in for Unity's MonoBehaviour: coroutines (run by CoroutineRunner in Coroutines.cs),
// Invoke/InvokeRepeating/CancelInvoke/IsInvoking on scaled time, print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            return CoroutineRunner.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
                    int n = m.GetParameters().Length;
                    if (n > 1 || (n == 0 && value != null)) continue;
                    IEnumerator routine;
                    try
                    {
                        routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, n == 0 ? null : new object[] { value }, null);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, this);
                        return null;
                    }
                    return routine == null ? null : CoroutineRunner.Start(this, routine, methodName);
                }
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            CoroutineRunner.Stop(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            CoroutineRunner.Stop(routine);
        }

        public void StopCoroutine(string methodName)
        {
            CoroutineRunner.Stop(this, methodName);
        }

        public void StopAllCoroutines()
        {
            CoroutineRunner.StopAll(this);
        }

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // A repeatRate of zero or less is passed on and makes the call run only once (Run
            // cancels the entry after calling it), where Unity's InvokeRepeating throws for a
            // repeat rate that small.
            Invokes.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Invokes.Cancel(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Invokes.Cancel(this, methodName);
        }

        public bool IsInvoking()
        {
            return Invokes.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Invokes.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    // The pending Invoke/InvokeRepeating calls, run each frame after Update on scaled time.
    internal static class Invokes
    {
        class Entry
        {
            public MonoBehaviour owner;
            public string method;
            public double time;
            public float rate;
            public bool cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float delay, float rate)
        {
            s_Entries.Add(new Entry { owner = owner, method = method, time = Time.s_Time + Math.Max(0f, delay), rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_Entries)
                if (e.owner == (object)owner && (method == null || e.method == method)) e.cancelled = true;
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (Entry e in s_Entries)
                if (!e.cancelled && e.owner == (object)owner && (method == null || e.method == method)) return true;
            return false;
        }

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
                if (e.time > Time.s_Time + 1e-6) continue;
                if (e.rate > 0f) e.time += e.rate;
                else e.cancelled = true;
                MethodInfo m = Lifecycle.Find(e.owner.GetType(), e.method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                    continue;
                }
                Lifecycle.Call(e.owner, e.method);
            }
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static void Clear()
        {
            s_Entries.Clear();
        }
    }
}
