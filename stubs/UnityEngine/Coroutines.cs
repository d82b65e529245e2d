// Stand-in for Unity's coroutines and yield instructions: YieldInstruction, WaitForSeconds (scaled time),
// WaitForSecondsRealtime (unscaled time), WaitForEndOfFrame, CustomYieldInstruction, WaitUntil, WaitWhile,
// Coroutine; CoroutineRunner steps them on the player loop (nested IEnumerator, Coroutine, AsyncOperation).
// A coroutine that throws is logged and ends there; one yielding on it does not resume, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.s_Unscaled + waitTime;
                // The 1e-6 margin lets the wait end slightly early, while Unity's
                // WaitForSecondsRealtime compares the clock with the end time exactly.
                if (Time.s_Unscaled + 1e-6 < m_WaitUntil) return true;
                m_WaitUntil = -1;
                return false;
            }
        }

        public override void Reset() { m_WaitUntil = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }

        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Coroutine, Async }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal bool m_Threw;
        internal Wait m_Wait;
        internal int m_WaitFrame;
        internal bool m_YieldedAtEndOfFrame;
        internal double m_ResumeTime;
        internal object m_WaitOn;

        internal Coroutine() { }
    }

    internal static class CoroutineRunner
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        // Set by PlayerLoop while the end-of-frame phase runs.
        internal static bool s_InEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        // Runs the coroutine until it yields something to wait on, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.m_Threw = true;
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { co.m_Stack.Push(nested); continue; }
                co.m_WaitFrame = Time.frameCount;
                co.m_YieldedAtEndOfFrame = s_InEndOfFrame;
                co.m_WaitOn = y;
                if (y is WaitForSeconds)
                {
                    co.m_Wait = Coroutine.Wait.Seconds;
                    co.m_ResumeTime = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
                }
                else if (y is WaitForEndOfFrame) co.m_Wait = Coroutine.Wait.EndOfFrame;
                else if (y is Coroutine) co.m_Wait = Coroutine.Wait.Coroutine;
                else if (y is AsyncOperation) co.m_Wait = Coroutine.Wait.Async;
                else co.m_Wait = Coroutine.Wait.NextFrame;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            co.m_WaitOn = null;
        }

        static bool IsReady(Coroutine co, bool endOfFrame)
        {
            bool laterFrame = Time.frameCount > co.m_WaitFrame;
            switch (co.m_Wait)
            {
                case Coroutine.Wait.EndOfFrame:
                    return endOfFrame && (laterFrame || !co.m_YieldedAtEndOfFrame);
                case Coroutine.Wait.Seconds:
                    return !endOfFrame && laterFrame && Time.s_Time + 1e-6 >= co.m_ResumeTime;
                case Coroutine.Wait.Coroutine:
                    return !endOfFrame && laterFrame && ((Coroutine)co.m_WaitOn).m_Done && !((Coroutine)co.m_WaitOn).m_Threw;
                case Coroutine.Wait.Async:
                    return !endOfFrame && laterFrame && ((AsyncOperation)co.m_WaitOn).isDone;
                default:
                    return !endOfFrame && laterFrame;
            }
        }

        // One pass over the running coroutines: after Update (endOfFrame false) or at the end of the frame.
        internal static void RunPhase(bool endOfFrame)
        {
            s_InEndOfFrame = endOfFrame;
            try
            {
                foreach (Coroutine co in s_Running.ToArray())
                {
                    if (co.m_Done) continue;
                    if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy) { Finish(co); continue; }
                    if (IsReady(co, endOfFrame)) Advance(co);
                }
            }
            finally
            {
                s_InEndOfFrame = false;
                s_Running.RemoveAll(c => c.m_Done);
            }
        }

        internal static void Stop(Coroutine co)
        {
            if (co != null) Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Running)
                if (co.m_Owner == (object)owner && co.m_Routine == routine) Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in s_Running)
                if (co.m_Owner == (object)owner && co.m_MethodName == methodName) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Running)
                if (co.m_Owner == (object)owner) Finish(co);
        }

        internal static void Clear()
        {
            foreach (Coroutine co in s_Running) Finish(co);
            s_Running.Clear();
        }
    }
}
