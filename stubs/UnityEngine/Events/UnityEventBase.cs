// Stand-in for Unity's UnityEventBase (UnityEngine.Events): the listener list shared by every UnityEvent.
// Listeners added in code are kept in order; Invoke calls each one on a copy of the list, so a
// listener may add or remove listeners while it runs. The list is kept per event object outside its
// fields, so Instantiate, which copies an event's fields, gives the clone no listeners, as Unity copies
// none added at run time. Persistent listeners (what the editor wires: a prefab file's `wire` line) are
// a field: a target object, its public method and a fixed argument or none (then the event's own, if
// the method takes them); a clone's point to the clone's own target. They run first, as in Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Calls =
            new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> Calls
        {
            get { return s_Calls.GetValue(this, e => new List<Delegate>()); }
        }

        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Object target, string method, string argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) call.Invoke(args);
        }

        protected void AddCall(Delegate call)
        {
            if (call != null) Calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            if (call != null) Calls.RemoveAll(d => d.Equals(call));
        }

        protected Delegate[] GetCalls()
        {
            return Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(object[] args)
        {
            if (Object.IsNull(target)) return;
            MethodInfo[] methods = Array.FindAll(target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static), m => m.Name == method);
            MethodInfo call = Array.Find(methods, m => argument != null ? m.GetParameters().Length == 1 : Takes(m, args))
                ?? Array.Find(methods, m => m.GetParameters().Length == 0);
            if (call == null)
            {
                Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + method + " for its persistent listener");
                return;
            }
            object[] values = call.GetParameters().Length == 0 ? new object[0] : argument == null ? args : new[] { Parse(argument, call.GetParameters()[0].ParameterType) };
            try
            {
                call.Invoke(call.IsStatic ? null : target, values);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        static bool Takes(MethodInfo m, object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length != args.Length || ps.Length == 0) return false;
            for (int i = 0; i < ps.Length; i++)
                if (args[i] != null && !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
            return true;
        }

        internal static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
