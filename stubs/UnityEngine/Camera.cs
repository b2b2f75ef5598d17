// Stands in for the Unity engine: Camera. Nothing is drawn; the projections are real, from the transform and the lens, over the full screen.
namespace UnityEngine {
public class Camera : Behaviour {
	public float depth { get; set; }
	public float nearClipPlane { get; set; } = 0.3f;
	public float fieldOfView { get; set; } = 60f;
	public bool orthographic { get; set; }
	public float orthographicSize { get; set; } = 5f;

	// The first enabled camera tagged "MainCamera".
	public static Camera main {
		get {
			foreach (Camera c in FindObjectsOfType<Camera>())
				if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
			return null;
		}
	}

	float aspect { get { return (float)Screen.width / Screen.height; } }
	// Half-extents of the view at distance z from the camera, in camera space.
	Vector2 HalfExtents(float z) {
		float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		return new Vector2(h * aspect, h);
	}
	public Vector3 WorldToScreenPoint(Vector3 position) {
		Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
		Vector2 half = HalfExtents(local.z);
		if (half.y == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
		return new Vector3((local.x / half.x + 1f) * 0.5f * Screen.width, (local.y / half.y + 1f) * 0.5f * Screen.height, local.z);
	}
	public Vector3 ScreenToWorldPoint(Vector3 position) {
		Vector2 half = HalfExtents(position.z);
		Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * half.x, (position.y / Screen.height * 2f - 1f) * half.y, position.z);
		return transform.position + transform.rotation * local;
	}
	public Ray ScreenPointToRay(Vector3 position) {
		Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
		Vector3 direction = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
		return new Ray(origin, direction);
	}
}
}
