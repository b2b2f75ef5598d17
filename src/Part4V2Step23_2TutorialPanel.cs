/*
 * The camera tracks the first unvalidated Defense object, every castle object selection is
 * refused, and a button press ends the step. The button is not assigned in the inspector.
 * CanStartStep resolves it from linkedPanel by buttonLinkName, so StepStarting and StepEnding
 * depend on that lookup having succeeded.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class Part4V2Step23_2TutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public string buttonLinkName;
	public bool setTutorialObjectTrackers;

	public float cameraDistance = 10.0f;
	public Vector3 cameraPositionOffset;

	private Button button;
	private MapEditorInterface mapEditorInterface;
	private PlaceableObject gatlingBow;

	private void
		Update()
	{
		if( gatlingBow != null )
		{
			Vector3 cameraTo = gatlingBow.transform.position + cameraPositionOffset - CameraManager.Instance.gameCamera.transform.forward * cameraDistance;

			CameraManager.Instance.gameCamera.transform.DOKill();
			CameraManager.Instance.gameCamera.transform.DOMove( cameraTo , 0.6f );
		}
	}

	protected override void 
		StepStarting()
	{
		PlaceableObject[] placeableObjects = FindObjectsOfType<PlaceableObject>();
		// Only the first match in FindObjectsOfType order is taken. If there is none, gatlingBow
		// stays null and the camera is left alone, but the rest of the step still starts.
		for( int i=0; i<placeableObjects.Length; ++i )
		{
			PlaceableObject objectInstance = placeableObjects[i];
			if( objectInstance.ObjectData.actorType == ActorType.Defense
				&& !objectInstance.PlaceableObjData.isValidated
				)
			{
				gatlingBow = objectInstance;
				break;
			}
		}

		if( gatlingBow != null )
		{
			Vector3 cameraTo = gatlingBow.transform.position + cameraPositionOffset - CameraManager.Instance.gameCamera.transform.forward * cameraDistance;

			CameraManager.Instance.gameCamera.transform.DOKill();
			CameraManager.Instance.gameCamera.transform.DOMove( cameraTo , 0.6f );
		}

		mapEditorInterface.onCastleObjectSelect += OnCastleObjectSelect;

		button.enabled = true;
		button.interactable = true;
		button.onClick.AddListener( EndStep );

		TutorialObjectTracker[] uiTrackers = GetComponentsInChildren<TutorialObjectTracker>();
		foreach( TutorialObjectTracker tracker in uiTrackers )
		{
			tracker.targetGameObject = button.gameObject;
		}
	}

	protected override void 
		StepEnding()
	{
		mapEditorInterface.onCastleObjectSelect -= OnCastleObjectSelect;
		// Removing the listener keeps a later start of this panel from attaching EndStep a second
		// time.
		button.onClick.RemoveListener( EndStep );
		button.enabled = false;
	}

	protected override bool 
		CanStartStep()
	{
		button = TutorialManager.FindTutorialLinkComponent<Button>( linkedPanel , buttonLinkName );
		if( button == null ) return false;

		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if( mapEditorInterface == null ) return false;

		return true;
	}

	private void 
		OnCastleObjectSelect( CastleObject castleObject , ref bool allowSelection )
	{
		// Refuses every selection while the step is active.
		allowSelection = false;
	}
}
