using UnityEngine;
using DG.Tweening;

namespace Utilities
{
	/// <summary>
	/// Holds the game, UI, tutorial and background cameras and runs the game camera per screen: in
	/// the RTS (world map) mode it pans, glides and pinch-zooms the game camera itself, kept inside
	/// zoneBoundsCollider, unless cameraManagerInputBlocked; the other screens (CastleViewerInterface
	/// in the BattleReview mode) move the camera themselves.
	/// </summary>
	public class CameraManager : MonoBehaviour
	{
		public const float CENTER_TWEEN_TIME = 0.5f;

		public static CameraManager Instance;

		public Camera gameCamera;
		public Camera uiCamera;
		public Camera tutorialCamera;
		public Camera bgCamera;
		public bool cameraManagerInputBlocked;
		public BoxCollider zoneBoundsCollider;

		private GameCameraMode _cameraMode = GameCameraMode.Default;
		private bool _isTapDownOverUI;

		void Awake()
		{
			Instance = this;
			DontDestroyOnLoad(gameObject);	// the cameras stay when "Main" loads, as the other managers do
		}

		void OnDestroy()
		{
			if (Instance == this) Instance = null;
		}

		public void SetGameCameraMode(GameCameraMode pMode)
		{
			_cameraMode = pMode;
			CamMovementUtils.IsPanningCamera = false;
			CamMovementUtils.IsInertiaPanning = false;
		}

		/// <summary>Moves the game camera, at its height and angle, to look at the position.</summary>
		public void CenterOnPosition(Vector3 pPosition, bool pAnimate)
		{
			Transform cam = gameCamera.transform;
			Plane plane = new Plane(Vector3.up, pPosition);
			Ray ray = new Ray(cam.position, cam.forward);
			float enter = 0f;
			plane.Raycast(ray, out enter);
			Vector3 target = CamMovementUtils.RestrictCameraToBounds(pPosition - cam.forward * enter, cam.position, zoneBoundsCollider, false);
			cam.DOKill();
			if (pAnimate)
				cam.DOMove(target, CENTER_TWEEN_TIME);
			else
				cam.position = target;
		}

		void Update()
		{
			if (cameraManagerInputBlocked || gameCamera == null || _cameraMode != GameCameraMode.RTS)
				return;

			if (CamMovementUtils.IsInertiaPanning)
				CamMovementUtils.DoInertiaPanning(gameCamera, zoneBoundsCollider);
			CamMovementUtils.PinchZoomProc(gameCamera.gameObject, zoneBoundsCollider);

			if (Input.GetMouseButtonDown(0))
			{
				_isTapDownOverUI = InputUtils.IsPointerOverUIObject();
				CamMovementUtils.MouseDownPosition = Input.mousePosition;
				CamMovementUtils.IsInertiaPanning = false;
			}
			if (Input.GetMouseButton(0) && !_isTapDownOverUI && Input.touchCount < 2)
			{
				if (!CamMovementUtils.IsPanningCamera && CamMovementUtils.DidMouseMoveEnoughForDrag())
				{
					Ray ray = gameCamera.ScreenPointToRay(CamMovementUtils.MouseDownPosition);
					Plane ground = new Plane(Vector3.up, Vector3.zero);
					float enter;
					if (ground.Raycast(ray, out enter))
						CamMovementUtils.StartCameraPan(ray, ray.GetPoint(enter));
				}
				else if (CamMovementUtils.IsPanningCamera)
				{
					CamMovementUtils.DoCameraPanning(gameCamera, zoneBoundsCollider);
				}
			}
			if (Input.GetMouseButtonUp(0))
			{
				if (CamMovementUtils.IsPanningCamera)
					CamMovementUtils.IsInertiaPanning = true;
				CamMovementUtils.IsPanningCamera = false;
				_isTapDownOverUI = false;
			}
		}
	}
}
