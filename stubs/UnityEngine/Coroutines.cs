// Stands in for the Unity engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    /// <summary>
    /// m_Seconds is internal to this stub and is read by the coroutine scheduler when the wait
    /// begins.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_Until; } }
    }

    /// <summary>
    /// Only isDone is offered, and it turns true only when the stub sets m_Done; Unity's
    /// AsyncOperation also has progress, priority, allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        public bool isDone { get { return m_Done; } }
    }

    internal enum CoroutinePhase { Start, Update, Fixed, EndOfFrame }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_WaitFrame;
        float m_WaitUntil;
        internal bool m_Done;
        List<Coroutine> m_Waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner; m_Root = routine; m_MethodName = methodName;
            m_Stack.Push(routine);
        }
        internal void Stop() { m_Done = true; }
        // A coroutine waiting on this one resumes as soon as it ends, in the same frame.
        void Finish()
        {
            m_Done = true;
            if (m_Waiters != null) foreach (Coroutine w in m_Waiters) if (w.m_Wait == this) w.Step(CoroutinePhase.Start);
        }

        bool Ready(CoroutinePhase phase)
        {
            if (phase == CoroutinePhase.Start) return true;
            object w = m_Wait;
            if (w is WaitForEndOfFrame) return phase == CoroutinePhase.EndOfFrame;
            if (w is WaitForFixedUpdate) return phase == CoroutinePhase.Fixed;
            if (phase != CoroutinePhase.Update || Time.frameCount <= m_WaitFrame) return false;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= m_WaitUntil;
            if (w is Coroutine c) return c.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return true;
        }

        internal void Step(CoroutinePhase phase)
        {
            if (m_Done) return;
            if (!Object.IsAlive(m_Owner) || m_Owner.m_GameObject == null || !m_Owner.m_GameObject.activeInHierarchy) { m_Done = true; return; }
            if (!Ready(phase)) return;
            m_Wait = null;
            while (true)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); m_Done = true; return; }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                if (y is Coroutine awaited && !awaited.m_Done) (awaited.m_Waiters ?? (awaited.m_Waiters = new List<Coroutine>())).Add(this);
                if (y is WaitForSeconds ws) m_WaitUntil = Time.time + ws.m_Seconds;
                return;
            }
        }
    }
}
