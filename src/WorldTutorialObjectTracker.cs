/*
 * Projects a world-space target onto the UI each Update. The point is converted to screen space
 * with the world camera and back to world space with the UI camera, then offset. The target is a
 * fixed position, an object, or a point lerped between the two, chosen by the SetTarget overloads.
 * The child Image is hidden while an object target is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldTutorialObjectTracker : MonoBehaviour {


	public Camera cameraIn;//world
	public Camera cameraOut;//ui
	public GameObject targetGameObject;
	public TargetType targetType;
	public Vector3 targetPosition;
	public Vector3 offset;
	public Vector3 worldPositionOffset;
	public float lerpPercentage;


	public enum TargetType{
		Position,
		GameObject,
		LerpPosGO
	}
	private Image disabledImage;

	void Update() {
		// get in world cam
		if(cameraIn == null) {
			// The manager's game camera is used except during the single player tutorial. If none
			// is found or it is inactive, a CameraContainer's world camera is tried, then the
			// castle edit mode camera.
			if(!Singleton<TutorialManager>.Instance.IsTutorialActive(TutorialType.SinglePlayer)) {
				cameraIn = Utilities.CameraManager.Instance.gameCamera;
			}
			if(cameraIn == null || !cameraIn.gameObject.activeInHierarchy) {
				CameraContainer cameraContainer = (CameraContainer)FindObjectOfType(typeof(CameraContainer)); // works for combat mode + castle leveling mode
				if(cameraContainer != null) {
					cameraIn = cameraContainer.gameWorldCam;
				}
				else { // castle edit mode
					CastleBuilderEditModeListener listener = FindObjectOfType<CastleBuilderEditModeListener>();
					if(listener != null) {
						cameraIn = listener.gameObject.GetComponent<Camera>();
					}
				}
			}
		}

		if(cameraOut == null) {
			cameraOut = Utilities.CameraManager.Instance.uiCamera;
		}

		// position behind gameobject
		if(cameraIn != null && cameraOut != null) {

			Vector3 target = new Vector3();

			switch(targetType)
			{
				case TargetType.Position:
					target = this.targetPosition;
					ShowImages();
					break;
				case TargetType.GameObject:
					if(targetGameObject != null)	
					{
						target = targetGameObject.transform.position;
						ShowImages();
					}else{HideImages();}
					break;
				case TargetType.LerpPosGO:
					if(targetGameObject != null)
					{
						// A lerpPercentage of 0 gives targetPosition, 1 gives the object's
						// position and 0.5 their midpoint.
						target = Vector3.Lerp( targetPosition, targetGameObject.transform.position, lerpPercentage );
						ShowImages();
					}else{HideImages();}
					break;
			}
				
			// With a missing object the target stays at the zero vector plus this offset, although
			// the image is hidden.
			target += this.worldPositionOffset;

			Vector3 screenPos = cameraIn.WorldToScreenPoint(target);
			Vector3 uiPos = cameraOut.ScreenToWorldPoint(screenPos);
			gameObject.transform.position = uiPos + offset;
		}
	}

	public void ShowImages()
	{
		if(disabledImage != null) {
			disabledImage.enabled = true;
			disabledImage = null;
		}	
	}

	public void HideImages()
	{
		// Only the first child Image is hidden and remembered; ShowImages re-enables that same
		// one.
		if(disabledImage == null) { 
			disabledImage = GetComponentInChildren<Image>();
			disabledImage.enabled = false;
		}		
	}

	public void SetTarget( GameObject target )
	{
		this.targetType = TargetType.GameObject;
		this.targetGameObject = target;
	}
	public void SetTarget( Vector3 target )
	{
		this.targetType = TargetType.Position;
		this.targetPosition = target;
	}
	public void SetTarget( Vector3 target1, GameObject target2 )
	{
		this.targetType = TargetType.LerpPosGO;
		this.targetPosition = target1;
		this.targetGameObject = target2;
	}
}
