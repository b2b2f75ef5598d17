// Stands in for the Unity engine: MonoBehaviour (coroutines, Invoke, print).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return StartRoutine(routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, -1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            if (!CanRun()) return null;
            var ps = m.GetParameters();
            object r;
            try { r = m.Invoke(m.IsStatic ? null : this, ps.Length == 0 ? null : new[] { value }); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); return null; }
            return r is IEnumerator e2 ? StartRoutine(e2, methodName) : null;
        }
        bool CanRun()
        {
            if (m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed) return true;
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return false;
        }
        Coroutine StartRoutine(IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!CanRun()) return null;
            var c = new Coroutine(this, routine, methodName);
            EngineLoop.AddCoroutine(c);
            c.Step(CoroutinePhase.Start);
            return c;
        }

        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(c => c.m_Owner == this && c.m_Root == routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(c => c.m_Owner == this && c.m_MethodName == methodName); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(c => c.m_Owner == this); }

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineLoop.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }
    }
}
