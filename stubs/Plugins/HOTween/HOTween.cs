// Stands in for HOTween (Holoville.HOTween): tweens that set a target's named property or field frame by frame, driven by a hidden engine-loop component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using DG.Tweening.Core;

namespace Holoville.HOTween
{
    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();

        public TweenParms Prop(string p_propName, object p_endVal)
        {
            props.Add(new KeyValuePair<string, object>(p_propName, p_endVal));
            return this;
        }
    }

    public class Tweener
    {
        internal readonly object target;
        readonly float duration;
        float elapsed;
        readonly List<Action<float>> appliers = new List<Action<float>>();
        public bool isComplete { get; private set; }
        internal bool killed;

        internal Tweener(object target, float duration, TweenParms parms)
        {
            this.target = target;
            this.duration = duration;
            foreach (KeyValuePair<string, object> p in parms.props)
            {
                Action<float> a = MakeApplier(p.Key, p.Value);
                if (a != null) appliers.Add(a);
            }
        }

        Action<float> MakeApplier(string name, object end)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            PropertyInfo pi = target.GetType().GetProperty(name, flags);
            FieldInfo fi = pi == null ? target.GetType().GetField(name, flags) : null;
            if (pi == null && fi == null) { Debug.LogWarning("HOTween: " + target.GetType().Name + " has no property or field named " + name); return null; }
            Func<object> get = () => pi != null ? pi.GetValue(target) : fi.GetValue(target);
            Action<object> set = v => { if (pi != null) pi.SetValue(target, v); else fi.SetValue(target, v); };
            object start = null;
            return t =>
            {
                if (start == null) start = get();
                set(Interpolate(start, end, t));
            };
        }

        /// <summary>
        /// This stub tweens only float, Vector3 and Quaternion values. Any other start value
        /// throws, and Step then kills that tween with a warning. HOTween also tweens colours,
        /// Vector2, Vector4, Rect, int and string values through its plugins.
        /// </summary>
        static object Interpolate(object a, object b, float t)
        {
            if (a is float) return TweenMath.Lerp((float)a, Convert.ToSingle(b), t);
            if (a is Vector3) return TweenMath.Lerp((Vector3)a, (Vector3)b, t);
            if (a is Quaternion) return Quaternion.Slerp((Quaternion)a, (Quaternion)b, t);
            throw new NotSupportedException("HOTween: cannot tween a " + a.GetType().Name);
        }

        internal void Advance(float dt)
        {
            UnityEngine.Object uo = target as UnityEngine.Object;
            if (!ReferenceEquals(uo, null) && uo == null) { killed = true; return; }
            elapsed += dt;
            float t = duration > 0f ? Math.Min(1f, elapsed / duration) : 1f;
            float eased = 1f - (1f - t) * (1f - t);
            foreach (Action<float> a in appliers) a(eased);
            if (t >= 1f) isComplete = true;
        }

        public IEnumerator WaitForCompletion()
        {
            while (!isComplete && !killed) yield return null;
        }
    }

    public static class HOTween
    {
        static readonly List<Tweener> tweens = new List<Tweener>();
        static HOTweenComponent component;

        public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
        {
            Tweener t = new Tweener(p_target, p_duration, p_parms);
            if (component == null)
            {
                GameObject go = new GameObject("HOTween");
                UnityEngine.Object.DontDestroyOnLoad(go);
                component = go.AddComponent<HOTweenComponent>();
            }
            tweens.Add(t);
            return t;
        }

        public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal)
        {
            return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));
        }

        public static int Kill(object p_target)
        {
            int n = 0;
            foreach (Tweener t in tweens)
                if (ReferenceEquals(t.target, p_target) && !t.killed) { t.killed = true; n++; }
            tweens.RemoveAll(t => t.killed);
            return n;
        }

        internal static void Step(float dt)
        {
            foreach (Tweener t in tweens.ToArray())
            {
                if (t.killed || t.isComplete) continue;
                try { t.Advance(dt); }
                catch (Exception e) { Debug.LogWarning("HOTween: tween killed after an error in its target: " + e.Message); t.killed = true; }
            }
            tweens.RemoveAll(t => t.killed || t.isComplete);
        }
    }

    // The hidden manager: advances every live tween each frame.
    public sealed class HOTweenComponent : MonoBehaviour
    {
        void Update() { HOTween.Step(Time.deltaTime); }
    }
}
