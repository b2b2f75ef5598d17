// Stands in for the Unity engine's player loop (each fixed step: FixedUpdate, then physics). The stand-in's own API (not Unity's): scenes, frames, reset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float due)> s_Destroys = new List<(Object, float)>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static float s_FixedAccum;
        static int s_Suspend;
        static bool s_InFrame;
        static Action s_PendingLoad;

        class InvokeEntry { public MonoBehaviour mb; public string name; public float due, rate; }

        /// <summary>True once Application.Quit was called: the host stops.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Frame step in seconds before timeScale.</summary>
        public static float FrameStep { get { return Time.Step; } }

        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

        internal static void Register(GameObject go) { s_Objects.Add(go); }
        internal static void Unregister(GameObject go) { s_Objects.Remove(go); }
        internal static List<GameObject> AllObjects() { return s_Objects; }
        internal static bool Suspended { get { return s_Suspend > 0; } }

        static IEnumerable<Behaviour> Behaviours()
        {
            foreach (GameObject go in s_Objects.ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    if (c is Behaviour b) yield return b;
        }

        public static void Frame()
        {
            s_InFrame = true;
            try
            {
                Time.frameCount++;
                // Each frame advances by the fixed FrameStep scaled by timeScale, whatever wall
                // time passed, whereas Unity measures the real frame time.
                float dt = FrameStep * Time.timeScale;
                Time.deltaTime = dt; Time.time += dt;
                Time.unscaledDeltaTime = FrameStep; Time.unscaledTime += FrameStep;
                Input.NextFrame();

                foreach (Behaviour b in Behaviours())
                    if (b.m_Live && !b.m_Started && Object.IsAlive(b) && b.m_Enabled) { b.m_Started = true; Messages.Call(b, "Start", null, false); }

                s_FixedAccum += dt;
                // At most ten fixed steps run in one frame, and if time is still owed after them
                // the whole remainder is dropped; Unity bounds this catch-up through
                // Time.maximumDeltaTime instead.
                for (int n = 0; Time.fixedDeltaTime > 0 && s_FixedAccum >= Time.fixedDeltaTime && n < 10; n++)
                {
                    s_FixedAccum -= Time.fixedDeltaTime;
                    Time.deltaTime = Time.fixedDeltaTime;
                    SendToLive("FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                    StepCoroutines(CoroutinePhase.Fixed);
                }
                if (s_FixedAccum >= Time.fixedDeltaTime) s_FixedAccum = 0;
                Time.deltaTime = dt;

                SendToLive("Update");
                RunInvokes();
                StepCoroutines(CoroutinePhase.Update);
                SendToLive("LateUpdate");
                // OnGUI is sent once per frame, with no GUI event behind it; Unity calls it once
                // for each GUI event, often several times a frame.
                SendToLive("OnGUI");
                StepCoroutines(CoroutinePhase.EndOfFrame);
                RunDestroys();
            }
            finally { s_InFrame = false; }
            if (s_PendingLoad != null) { Action a = s_PendingLoad; s_PendingLoad = null; LoadScene(a); }
        }

        // Frames run as fast as they can; while a WWW request is in flight each frame also waits a millisecond of wall time.
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done() && !QuitRequested; i++)
            {
                Frame();
                if (WWW.s_InFlight > 0) System.Threading.Thread.Sleep(1);
            }
            return done();
        }

        /// <summary>Sends OnApplicationPause(paused) to the scripts, as the device does when the app goes to the background and back.</summary>
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void Reset()
        {
            for (int pass = 0; pass < 3 && s_Objects.Count > 0; pass++)
                foreach (GameObject go in s_Objects.ToArray()) if (Object.IsAlive(go) && go.transform.m_Parent == null) go.DestroyNow();
            foreach (GameObject go in s_Objects) { go.m_Destroyed = true; foreach (Component c in go.m_Components) c.m_Destroyed = true; }
            s_Objects.Clear(); s_Coroutines.Clear(); s_Destroys.Clear(); s_Invokes.Clear(); s_Scenes.Clear();
            s_FixedAccum = 0; s_Suspend = 0; s_PendingLoad = null; s_InFrame = s_InLoad = false;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.ResetCache();
            Resources.ResetCache();
            Physics.Reset();
            Application.ResetState();
        }

        static void SendToLive(string message)
        {
            foreach (Behaviour b in Behaviours())
                if (b.m_Live && b.m_Started && b.m_Enabled && Object.IsAlive(b)) Messages.Call(b, message, null, false);
        }
        internal static void Broadcast(string message, object arg)
        {
            foreach (Behaviour b in Behaviours())
                if (b.m_Live && Object.IsAlive(b) && Messages.Find(b.GetType(), message, -1) != null) Messages.CallWith(b, message, arg);
        }

        // Scenes
        internal static void BuildScene(Action build)
        {
            var before = new HashSet<GameObject>(s_Objects, ReferenceEqualityComparer.Instance);
            s_Suspend++;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Suspend--; }
            if (s_Suspend > 0) return;
            foreach (GameObject go in s_Objects.Where(g => !before.Contains(g)).ToList())
                if (Object.IsAlive(go) && go.activeInHierarchy) go.OnActivated();
        }
        static bool s_InLoad;
        internal static void LoadScene(Action load)
        {
            if (s_InFrame || s_InLoad) { s_PendingLoad = load; return; }
            s_InLoad = true;
            try { load(); } finally { s_InLoad = false; }
        }
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (Object.IsAlive(go) && go.transform.m_Parent == null && !go.m_DontDestroy && !go.m_IsTemplate) go.DestroyNow();
            s_Destroys.RemoveAll(d => !Object.IsAlive(d.obj));
        }

        // Destroy
        internal static void ScheduleDestroy(Object obj, float t) { s_Destroys.Add((obj, Time.time + Math.Max(0f, t))); }
        static void RunDestroys()
        {
            var due = s_Destroys.Where(d => d.due <= Time.time).ToList();
            s_Destroys.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) if (Object.IsAlive(d.obj)) d.obj.DestroyNow();
        }

        // Coroutines
        internal static void AddCoroutine(Coroutine c) { s_Coroutines.Add(c); }
        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Coroutines) if (match(c)) c.Stop();
        }
        static void StepCoroutines(CoroutinePhase phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray()) c.Step(phase);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // Invoke
        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate)
        {
            s_Invokes.Add(new InvokeEntry { mb = mb, name = name, due = Time.time + time, rate = rate });
        }
        internal static void CancelInvokes(MonoBehaviour mb, string name) { s_Invokes.RemoveAll(i => i.mb == (object)mb && (name == null || i.name == name)); }
        static void RunInvokes()
        {
            s_Invokes.RemoveAll(i => !Object.IsAlive(i.mb));
            foreach (InvokeEntry i in s_Invokes.ToArray())
            {
                if (i.due > Time.time || !s_Invokes.Contains(i) || !Object.IsAlive(i.mb)) continue;
                if (i.rate > 0) i.due += i.rate; else s_Invokes.Remove(i);
                if (!i.mb.m_GameObject.activeInHierarchy) continue;
                var m = Messages.Find(i.mb.GetType(), i.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
                else Messages.Invoke(i.mb, m, null);
            }
        }
    }
}
