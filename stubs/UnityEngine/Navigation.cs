// Stands in for the Unity engine: navigation (Unity 5.4, namespace UnityEngine). The whole world is walkable: paths are straight
// and complete, and an agent moves straight to its destination each frame at its speed.
namespace UnityEngine {
public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }
public class NavMeshPath {
	internal Vector3[] m_Corners = new Vector3[0];
	public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }
	public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
}
public struct NavMeshHit {
	public Vector3 position { get; set; }
}
public static class NavMesh {
	public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
		path.m_Corners = new[] { sourcePosition, targetPosition }; path.status = NavMeshPathStatus.PathComplete;
		return true;
	}
	public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
		hit = new NavMeshHit { position = sourcePosition };
		return true;
	}
}
public class NavMeshObstacle : Behaviour {}
public class NavMeshAgent : Behaviour {
	Vector3 m_Destination; bool m_HasPath, m_Stopped;
	public float speed { get; set; } = 3.5f;
	public float acceleration { get; set; } = 8f;
	public float stoppingDistance { get; set; }
	public bool updateRotation { get; set; } = true;
	/// <summary>
	/// This is false in this stub; in Unity it stays true for a while after SetDestination, until
	/// the path has been computed.
	/// </summary>
	public bool pathPending { get { return false; } }
	public bool hasPath { get { return m_HasPath; } }
	public Vector3 destination { get { return m_Destination; } set { SetDestination(value); } }
	public float remainingDistance { get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; } }
	public Vector3 desiredVelocity { get { return m_HasPath && !m_Stopped ? (m_Destination - transform.position).normalized * speed : Vector3.zero; } }
	/// <summary>
	/// This stub returns the desired velocity itself, so acceleration is never applied; a Unity
	/// agent speeds up to it at its acceleration.
	/// </summary>
	public Vector3 velocity { get { return desiredVelocity; } }
	public bool SetDestination(Vector3 target) { m_Destination = target; m_HasPath = true; return true; }
	public void Stop() { m_Stopped = true; }
	public void Resume() { m_Stopped = false; }
	public void Move(Vector3 offset) { transform.position += offset; }
	void Update() {
		if (!m_HasPath || m_Stopped) return;
		Vector3 to = m_Destination - transform.position;
		float step = speed * Time.deltaTime, dist = to.magnitude;
		if (updateRotation && new Vector3(to.x, 0f, to.z) != Vector3.zero) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
		if (dist - step <= stoppingDistance) { transform.position += to.normalized * Mathf.Max(0f, dist - stoppingDistance); m_HasPath = false; }
		else transform.position += to * (step / dist);
	}
}
}
