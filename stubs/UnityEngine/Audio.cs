// Stands in for the Unity engine: audio. Nothing is heard; a source plays its clip for the clip's length (in unscaled frame time) unless it loops.
namespace UnityEngine {
public enum AudioRolloffMode { Logarithmic, Linear, Custom }
public class AudioClip : Object {
	public int samples { get; private set; }
	public int frequency { get; private set; }
	public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream) {
		return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
	}
}
public class AudioSource : Behaviour {
	bool m_Playing; float m_StartTime;
	public AudioClip clip { get; set; }
	public float volume { get; set; } = 1f;
	public float pitch { get; set; } = 1f;
	public bool loop { get; set; }
	public int priority { get; set; } = 128;
	public float panStereo { get; set; }
	public float spatialBlend { get; set; }
	public float spread { get; set; }
	public AudioRolloffMode rolloffMode { get; set; }
	public float minDistance { get; set; } = 1f;
	public float maxDistance { get; set; } = 500f;
	public bool playOnAwake { get; set; } = true;
	float elapsed { get { return (Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch); } }
	public float time { get { if (!isPlaying || clip.length <= 0f) return 0f; float t = Mathf.Max(0f, elapsed); return loop ? t % clip.length : t; } }
	public bool isPlaying { get { return m_Playing && clip != null && (loop || elapsed < clip.length); } }
	public void Play() { Play(0UL); }
	// delay counts samples at 44.1 kHz, as Unity counts it.
	public void Play(ulong delay) { m_Playing = clip != null; m_StartTime = Time.unscaledTime + delay / 44100f; }
	public void Stop() { m_Playing = false; }
	public void Pause() { m_Playing = false; }
}
}
