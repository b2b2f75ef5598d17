// Stands in for the Unity engine: physics without a world. Bodies keep their values (forces change velocity), rays and overlaps find nothing.
namespace UnityEngine {
public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
public class Rigidbody : Component {
	public Vector3 velocity { get; set; }
	public Vector3 angularVelocity { get; set; }
	public bool isKinematic { get; set; }
	public bool useGravity { get; set; } = true;
	public float mass { get; set; } = 1f;
	public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
		if (isKinematic) return;
		switch (mode) {
			case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
			case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
			case ForceMode.Impulse: velocity += force / mass; break;
			default: velocity += force; break;
		}
	}
	public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }
	public void WakeUp() {}
}
public class Collider : Component {
	bool m_Enabled = true;
	public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	public bool isTrigger { get; set; }
	public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default(RaycastHit); return false; }
}
public class BoxCollider : Collider {
	public Vector3 center { get; set; }
	public Vector3 size { get; set; } = Vector3.one;
}
public class SphereCollider : Collider {
	public float radius { get; set; } = 0.5f;
}
public class CapsuleCollider : Collider {}
public class Collision {
	public Collider collider { get; internal set; }
}
public struct RaycastHit {
	public Vector3 point { get; set; }
	public Collider collider { get; internal set; }
}
public static class Physics {
	public const int DefaultRaycastLayers = -5;
	public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
	public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) { hitInfo = default(RaycastHit); return false; }
	public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) { return new Collider[0]; }
}
}
