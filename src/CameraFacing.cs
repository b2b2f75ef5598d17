/*
 * Turns its object every frame to face a camera, keeping its chosen axis aligned with the camera's
 * matching axis. When no camera is assigned, Start picks one from whichever gameplay or editor
 * context is present.
 */
using UnityEngine;
using Utilities;

public class CameraFacing : MonoBehaviour
{
	public enum Axis
	{
		up = 0,
		down = 1,
		left = 2,
		right = 3,
		forward = 4,
		back = 5
	}

	public Camera referenceCamera;

	public bool reverseFace;

	public Axis axis;

	public Vector3 GetAxis(Axis refAxis)
	{
		switch (refAxis)
		{
		case Axis.down:
			return Vector3.down;
		case Axis.forward:
			return Vector3.forward;
		case Axis.back:
			return Vector3.back;
		case Axis.left:
			return Vector3.left;
		case Axis.right:
			return Vector3.right;
		// Axis.up and any unlisted value fall through to up.
		default:
			return Vector3.up;
		}
	}

	private void Start()
	{
		if (referenceCamera == null)
		{
			if (Singleton<GameManager>.Instance.currentGameplay != null)
			{
				referenceCamera = Singleton<GameManager>.Instance.currentGameplay.gameWorldCamContainer.uiWorldCam;
			}
			else if ((bool)Object.FindObjectOfType<DevCastleBuilder>())
			{
				referenceCamera = CameraManager.Instance.gameCamera;
			}
			else if ((bool)Object.FindObjectOfType<WorldControlInterface>())
			{
				referenceCamera = CameraManager.Instance.uiCamera;
			}
			else if ((bool)Object.FindObjectOfType<CastleViewerInterface>())
			{
				referenceCamera = CameraManager.Instance.gameCamera;
			}
			// UpdatePosition runs here only when Start had to search for a camera. If no context
			// matched, referenceCamera stays null and Update does nothing.
			UpdatePosition();
		}
	}

	private void Update()
	{
		UpdatePosition();
	}

	public void UpdatePosition()
	{
		if ((bool)referenceCamera)
		{
			// The target lies one unit along the camera's back vector, so the object's forward
			// turns toward the camera; reverseFace flips this to the camera's forward.
			Vector3 pTarget = base.transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.forward : Vector3.back);
			Vector3 pDirection = referenceCamera.transform.rotation * GetAxis(axis);
			base.transform.LookAt(pTarget, pDirection);
		}
	}
}
