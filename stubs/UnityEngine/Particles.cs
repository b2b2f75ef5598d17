// Stands in for the Unity engine: particle systems. Nothing is emitted: a system plays for its duration (forever when it loops) and keeps its settings.
namespace UnityEngine {
public class ParticleSystem : Component {
	bool m_Playing; float m_StartTime, m_PausedAt = -1f;
	public float duration { get; set; } = 5f;
	public bool loop { get; set; } = true;
	public float emissionRate { get; set; } = 10f;
	public bool enableEmission { get; set; } = true;
	public float startSize { get; set; } = 1f;
	public float startSpeed { get; set; } = 5f;
	public int maxParticles { get; set; } = 1000;
	public float gravityModifier { get; set; }
	public bool isPlaying { get { return m_Playing && (loop || Time.time - m_StartTime < duration); } }
	ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }
	public void Play(bool withChildren = true) {
		foreach (ParticleSystem ps in Systems(withChildren)) {
			if (ps.m_Playing) continue;
			ps.m_StartTime = Time.time - (ps.m_PausedAt >= 0f ? ps.m_PausedAt : 0f); ps.m_PausedAt = -1f; ps.m_Playing = true;
		}
	}
	public void Stop(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) { ps.m_Playing = false; ps.m_PausedAt = -1f; } }
	public void Pause(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) if (ps.m_Playing) { ps.m_PausedAt = Time.time - ps.m_StartTime; ps.m_Playing = false; } }
	// No particle is ever emitted, so clearing leaves the playing state as it is.
	public void Clear(bool withChildren = true) {}
	public bool IsAlive(bool withChildren = true) { foreach (ParticleSystem ps in Systems(withChildren)) if (ps.isPlaying) return true; return false; }
}
// Legacy particles: an emitter holds the particles set on it.
public struct Particle {
	public Vector3 position { get; set; }
	public Color color { get; set; }
}
public class ParticleEmitter : Component {
	Particle[] m_Particles = new Particle[0];
	public bool emit { get; set; } = true;
	public float maxEnergy { get; set; } = 3f;
	public Particle[] particles { get { return (Particle[])m_Particles.Clone(); } set { m_Particles = value ?? new Particle[0]; } }
	public int particleCount { get { return m_Particles.Length; } }
}
}
