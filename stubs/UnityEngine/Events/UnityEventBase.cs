// Stand-in for Unity's UnityEventBase (UnityEngine.Events): the listener list shared by every UnityEvent.
// Listeners added in code are kept in order; Invoke calls each one on a copy of the list, so a
// listener may add or remove listeners while it runs. There are no persistent (inspector) listeners.
// The list is kept per event object outside its fields, so Instantiate, which copies an event's
// fields, gives the clone no listeners, as Unity copies none added at run time.
using System;
using System.Collections.Generic;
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
            return 0;
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }
}
