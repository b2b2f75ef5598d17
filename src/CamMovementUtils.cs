using UnityEngine;

/// <summary>
/// Camera movement shared by the map, castle-builder and battle screens: drag panning with inertia,
/// pinch zoom along the view direction, screen-edge panning while dragging an object, and keeping
/// the camera inside a bounds box (its width and depth limit panning, its height the zoom range).
/// </summary>
public static class CamMovementUtils
{
	public const float DRAG_THRESHOLD = 10f;
	public const float INERTIA_DAMPING = 5f;
	public const float INERTIA_STOP_SPEED = 0.1f;
	public const float PINCH_ZOOM_SPEED = 0.5f;
	public const float SCREEN_EDGE_MARGIN = 0.1f;
	public const float SCREEN_EDGE_PAN_SPEED = 20f;
	public const int MAX_ZOOM_LEVEL = 5;

	public static bool IsPanningCamera;
	public static bool IsInertiaPanning;
	public static Vector3 MouseDownPosition;

	private static Plane _panPlane;
	private static Vector3 _panGrabPoint;
	private static Vector3 _panVelocity;

	public static bool DidMouseMoveEnoughForDrag()
	{
		return (Input.mousePosition - MouseDownPosition).magnitude > DRAG_THRESHOLD;
	}

	/// <summary>Starts a drag pan holding the ground point under the pointer.</summary>
	public static void StartCameraPan(Ray pRay, Vector3 pHitPoint)
	{
		_panPlane = new Plane(Vector3.up, pHitPoint);
		_panGrabPoint = pHitPoint;
		_panVelocity = Vector3.zero;
		IsPanningCamera = true;
		IsInertiaPanning = false;
	}

	/// <summary>Moves the camera so the grabbed ground point stays under the pointer.</summary>
	public static void DoCameraPanning(Camera pCamera, BoxCollider pBounds)
	{
		Ray ray = pCamera.ScreenPointToRay(Input.mousePosition);
		float enter;
		if (!_panPlane.Raycast(ray, out enter)) return;
		Vector3 delta = _panGrabPoint - ray.GetPoint(enter);
		delta.y = 0f;
		MoveCamera(pCamera.transform, pCamera.transform.position + delta, pBounds, true);
	}

	/// <summary>Keeps the camera gliding after a pan, slowing until it stops.</summary>
	public static void DoInertiaPanning(Camera pCamera, BoxCollider pBounds)
	{
		_panVelocity = Vector3.Lerp(_panVelocity, Vector3.zero, Mathf.Clamp01(INERTIA_DAMPING * Time.deltaTime));
		if (_panVelocity.magnitude < INERTIA_STOP_SPEED)
		{
			IsInertiaPanning = false;
			return;
		}
		MoveCamera(pCamera.transform, pCamera.transform.position + _panVelocity * Time.deltaTime, pBounds, false);
	}

	/// <summary>Pans towards the screen edge the pointer is near (while an object is dragged).</summary>
	public static void DoScreenEdgeCameraPanning(Camera pCamera, BoxCollider pBounds)
	{
		Vector3 pointer = Input.mousePosition;
		float marginX = Screen.width * SCREEN_EDGE_MARGIN, marginY = Screen.height * SCREEN_EDGE_MARGIN;
		float x = pointer.x < marginX ? -1f : (pointer.x > Screen.width - marginX ? 1f : 0f);
		float y = pointer.y < marginY ? -1f : (pointer.y > Screen.height - marginY ? 1f : 0f);
		if (x == 0f && y == 0f) return;
		Vector3 right = pCamera.transform.right, forward = pCamera.transform.forward;
		right.y = 0f;
		forward.y = 0f;
		Vector3 move = (right.normalized * x + forward.normalized * y) * SCREEN_EDGE_PAN_SPEED * Time.deltaTime;
		pCamera.transform.position = RestrictCameraToBounds(pCamera.transform.position + move, pCamera.transform.position, pBounds, false);
	}

	/// <summary>Two-finger pinch: moves the camera (or the battle rig's parent) along the view direction.</summary>
	public static void PinchZoomProc(GameObject pCamObject, BoxCollider pBounds, bool pIsGameWorld = false)
	{
		if (Input.touchCount != 2) return;
		Touch touchZero = Input.GetTouch(0), touchOne = Input.GetTouch(1);
		float prevDistance = ((touchZero.position - touchZero.deltaPosition) - (touchOne.position - touchOne.deltaPosition)).magnitude;
		float distance = (touchZero.position - touchOne.position).magnitude;
		Vector3 forward = ViewDirection(pCamObject, pIsGameWorld);
		Vector3 oldPos = pCamObject.transform.position;
		pCamObject.transform.position = RestrictCameraToBounds(oldPos + forward * (distance - prevDistance) * PINCH_ZOOM_SPEED, oldPos, pBounds, true);
	}

	/// <summary>Zooms all the way in: down the view direction to the bottom of the bounds.</summary>
	public static void ZoomInToMax(GameObject pCamObject, BoxCollider pBounds, bool pIsGameWorld)
	{
		Vector3 min, max;
		if (GetBounds(pBounds, out min, out max))
			ZoomToHeight(pCamObject, min.y, pBounds, pIsGameWorld);
	}

	/// <summary>Zooms to one of the levels 0 (closest) to MAX_ZOOM_LEVEL (farthest) of the bounds' height.</summary>
	public static void ZoomToLevel(int pLevel, GameObject pCamObject, BoxCollider pBounds)
	{
		Vector3 min, max;
		if (GetBounds(pBounds, out min, out max))
			ZoomToHeight(pCamObject, Mathf.Lerp(min.y, max.y, Mathf.Clamp01((float)pLevel / MAX_ZOOM_LEVEL)), pBounds, false);
	}

	/// <summary>
	/// Keeps a camera position inside the bounds' width and depth; with pRestrictHeight a position
	/// outside its height range is refused and the old position kept.
	/// </summary>
	public static Vector3 RestrictCameraToBounds(Vector3 pNewPos, Vector3 pOldPos, BoxCollider pBounds, bool pRestrictHeight)
	{
		Vector3 min, max;
		if (!GetBounds(pBounds, out min, out max)) return pNewPos;
		if (pRestrictHeight && max.y - min.y > 0.01f && (pNewPos.y < min.y || pNewPos.y > max.y))
			pNewPos = pOldPos;
		pNewPos.x = Mathf.Clamp(pNewPos.x, min.x, max.x);
		pNewPos.z = Mathf.Clamp(pNewPos.z, min.z, max.z);
		return pNewPos;
	}

	private static void MoveCamera(Transform pCamera, Vector3 pNewPos, BoxCollider pBounds, bool pTrackVelocity)
	{
		Vector3 oldPos = pCamera.position;
		pCamera.position = RestrictCameraToBounds(pNewPos, oldPos, pBounds, false);
		if (pTrackVelocity && Time.deltaTime > 0f)
			_panVelocity = (pCamera.position - oldPos) / Time.deltaTime;
	}

	private static Vector3 ViewDirection(GameObject pCamObject, bool pIsGameWorld)
	{
		Camera cam = pIsGameWorld ? pCamObject.GetComponentInChildren<Camera>() : pCamObject.GetComponent<Camera>();
		return cam != null ? cam.transform.forward : pCamObject.transform.forward;
	}

	private static void ZoomToHeight(GameObject pCamObject, float pHeight, BoxCollider pBounds, bool pIsGameWorld)
	{
		Vector3 forward = ViewDirection(pCamObject, pIsGameWorld);
		if (Mathf.Abs(forward.y) < 0.0001f) return;
		Vector3 pos = pCamObject.transform.position;
		pos += forward * ((pHeight - pos.y) / forward.y);
		pCamObject.transform.position = RestrictCameraToBounds(pos, pos, pBounds, false);
	}

	private static bool GetBounds(BoxCollider pBounds, out Vector3 pMin, out Vector3 pMax)
	{
		pMin = pMax = Vector3.zero;
		if (pBounds == null) return false;
		Vector3 a = pBounds.transform.TransformPoint(pBounds.center - pBounds.size * 0.5f);
		Vector3 b = pBounds.transform.TransformPoint(pBounds.center + pBounds.size * 0.5f);
		pMin = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
		pMax = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
		return true;
	}
}
