// Stands in for DOTween (DG.Tweening): tweens that change their targets' values frame by frame, driven by a hidden engine-loop component.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    /// <summary>
    /// DOTween.To wraps a getter and setter in a ValueTweener and adds it to a static list,
    /// creating a hidden DontDestroyOnLoad "[DOTween]" object whose Update calls Step with scaled
    /// or unscaled delta (per SetUpdate). Each Advance first runs down the delay, reads the start
    /// value on the first frame after it, then accumulates position and counts finished loops,
    /// where negative loops repeat forever. Render passes the eased fraction to the setter,
    /// reversing odd loops for Yoyo. On completion the tween goes inactive and calls onComplete. A
    /// destroyed Unity target, or a setter that throws, deactivates it silently or with a warning.
    /// Inactive tweens leave the list after each Step or Kill.
    /// </summary>
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // The hidden manager: advances every live tween each frame.
    public sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Step(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }

    internal static class TweenMath
    {
        public static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t)); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t)); }
        public static Color Lerp(Color a, Color b, float t) { return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t)); }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, OutQuad, OutQuart, OutBack, OutElastic }
    public enum LoopType { Restart, Yoyo }
    public enum ScrambleMode { None, Numerals }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent component;

        internal static void Add(Tween t)
        {
            if (component == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                component = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
        }

        internal static void Step(float dt, float unscaledDt)
        {
            foreach (Tween t in tweens.ToArray())
                if (t.active) t.Advance(t.independentUpdate ? unscaledDt : dt);
            tweens.RemoveAll(t => !t.active);
        }

        static int Kill(Func<Tween, bool> match, bool complete)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && match(t)) { t.Kill(complete); n++; }
            tweens.RemoveAll(t => !t.active);
            return n;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            return Kill(t => Equals(t.id, targetOrId) || (t.target != null && ReferenceEquals(t.target, targetOrId)), complete);
        }

        public static int KillAll(bool complete = false) { return Kill(t => true, complete); }

        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in tweens) t.active = false;
            tweens.Clear();
            if (destroy && component != null) UnityEngine.Object.Destroy(component.gameObject);
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) { return Make(getter, setter, endValue, duration, TweenMath.Lerp); }
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) { return Make(getter, setter, endValue, duration, TweenMath.Lerp); }
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) { return Make(getter, setter, endValue, duration, TweenMath.Lerp); }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, object target = null)
        {
            T start = default(T);
            ValueTweener t = new ValueTweener(duration, target, () => start = getter(), e => setter(lerp(start, endValue, e)));
            Add(t);
            return t;
        }
    }

    public abstract class Tween
    {
        public object id;
        public object target;
        public TweenCallback onComplete;
        internal float duration, delay, position;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool independentUpdate, active = true, started, complete;

        internal Tween(float duration, object target) { this.duration = duration; this.target = target; }

        internal abstract void Startup();
        internal abstract void Apply(float easedValue);

        bool TargetDestroyed()
        {
            UnityEngine.Object uo = target as UnityEngine.Object;
            return !ReferenceEquals(uo, null) && uo == null;
        }

        internal void Advance(float dt)
        {
            if (TargetDestroyed()) { active = false; return; }
            if (delay > 0f) { delay -= dt; if (delay > 0f) return; dt = -delay; delay = 0f; }
            try
            {
                if (!started) { started = true; Startup(); }
                position += dt;
                while (!complete && position >= duration)
                {
                    completedLoops++;
                    if (duration <= 0f || (loops >= 0 && completedLoops >= loops)) complete = true;
                    else position -= duration;
                }
                Render();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: tween killed after an error in its target: " + e.Message);
                active = false;
                return;
            }
            if (complete) Finish();
        }

        void Render()
        {
            float t = complete ? 1f : (duration > 0f ? position / duration : 1f);
            bool backwards = loopType == LoopType.Yoyo && (complete ? (completedLoops - 1) % 2 == 1 : completedLoops % 2 == 1);
            if (backwards) t = 1f - t;
            Apply(Easing.Evaluate(ease, t));
        }

        void Finish()
        {
            active = false;
            if (onComplete != null) onComplete();
        }

        internal void Kill(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst) Complete();
            active = false;
        }

        internal void Complete()
        {
            if (!active || loops < 0) return;
            if (TargetDestroyed()) { active = false; return; }
            delay = 0f;
            if (!started) { started = true; Startup(); }
            completedLoops = Math.Max(loops, 1);
            complete = true;
            Render();
            Finish();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(float duration, object target) : base(duration, target) { }
    }

    internal sealed class ValueTweener : Tweener
    {
        readonly Action startup;
        readonly Action<float> apply;
        internal ValueTweener(float duration, object target, Action startup, Action<float> apply) : base(duration, target) { this.startup = startup; this.apply = apply; }
        internal override void Startup() { startup(); }
        internal override void Apply(float e) { apply(e); }
    }

    internal static class Easing
    {
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuart: return 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1);
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    // A yield instruction that waits until the tween is complete or killed.
    public sealed class TweenWaitForCompletion : CustomYieldInstruction
    {
        readonly Tween tween;
        internal TweenWaitForCompletion(Tween tween) { this.tween = tween; }
        public override bool keepWaiting { get { return tween.active && !tween.complete; } }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.independentUpdate = isIndependentUpdate; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { if (t != null) { t.loops = loops; t.loopType = loopType; } return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { if (t != null) t.id = id; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { if (t != null) t.Kill(complete); }
        public static void Complete(this Tween t) { if (t != null) t.Complete(); }
        public static bool IsActive(this Tween t) { return t != null && t.active; }
        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return t == null ? null : new TweenWaitForCompletion(t); }
    }
}
