// Stands in for the Unity engine: Animator and legacy Animation. Nothing is animated: an animator keeps its parameters and its
// state. Controllers and clips are art, so a state is a blank clip one second long: an animator starts in "Idle", which loops,
// and a state played (Play, CrossFade) runs once, normalizedTime going 0 to 1 at the animator's speed in game time, then
// goes back to "Idle" as a controller's exit transition would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }
    public class Avatar : Object { }
    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController { }
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }
    public struct AnimatorStateInfo
    {
        internal int m_Hash; internal float m_NormalizedTime;
        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash; }
        public float length { get { return 1f; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public class Animator : Behaviour
    {
        static readonly int s_DefaultState = StringToHash("Idle");
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_StateHash = s_DefaultState; float m_StateStart, m_StateOffset;
        public float speed { get; set; } = 1f;
        public Avatar avatar { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // Unity's hash of a name: CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        // An empty name replays the current state at the given time.
        public void Play(string stateName, int layer, float normalizedTime) { EndPlayedState(); Play(string.IsNullOrEmpty(stateName) ? m_StateHash : StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            EndPlayedState();
            m_StateOffset = float.IsNegativeInfinity(normalizedTime) ? (stateNameHash == m_StateHash ? CurrentTime : 0f) : normalizedTime;
            m_StateHash = stateNameHash; m_StateStart = Time.time;
        }
        public void CrossFade(string stateName, float transitionDuration) { CrossFade(stateName, transitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
        // There are no controller assets: an animator with a controller takes any state as present, one without has none.
        public bool HasState(int layerIndex, int stateID) { return runtimeAnimatorController != null; }
        public bool IsInTransition(int layerIndex) { return false; }
        float CurrentTime { get { return m_StateOffset + (Time.time - m_StateStart) * speed; } }
        // A played state that has reached the end of its one cycle hands over to "Idle" from the moment it ended.
        void EndPlayedState()
        {
            if (m_StateHash == s_DefaultState || speed <= 0f || CurrentTime < 1f) return;
            m_StateStart += Math.Max(0f, 1f - m_StateOffset) / speed;
            m_StateHash = s_DefaultState; m_StateOffset = 0f;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { EndPlayedState(); return new AnimatorStateInfo { m_Hash = m_StateHash, m_NormalizedTime = CurrentTime }; }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }

        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, dampTime > 0f ? Mathf.Lerp(GetFloat(id), value, Mathf.Clamp01(deltaTime / dampTime)) : value); }
        public float GetFloat(int id) { object v; return m_Params.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public bool GetBool(string name) { object v; return m_Params.TryGetValue(StringToHash(name), out v) && v is bool && (bool)v; }
    }

    // Legacy animation: states have no clips, so their length is zero.
    public class AnimationState
    {
        public string name { get; internal set; }
        public float length { get { return 0f; } }
    }
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        public AnimationState this[string name] { get { AnimationState s; if (!m_States.TryGetValue(name, out s)) m_States[name] = s = new AnimationState { name = name }; return s; } }
        string m_Playing;
        public void CrossFade(string animation) { m_Playing = animation; }
        public void CrossFade(string animation, float fadeLength) { m_Playing = animation; }
    }
}
