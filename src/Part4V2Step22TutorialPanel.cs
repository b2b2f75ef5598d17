/*
 * Drives a map editor tutorial step in which a room must be placed near placementLocation with a
 * suitable rotation. CanStartStep finds the linked confirm button and the scene's
 * MapEditorInterface, and StepStarting and StepEnding then use both without null checks, so
 * CanStartStep must succeed first. While the step runs, cancelling a placement is refused and
 * drags must stay within one unit of the target. A confirm is refused until both position and
 * rotation pass, and a passing confirm ends the step. World trackers point at the target location
 * and UI trackers point at the confirm button.
 */
using UnityEngine;
using UnityEngine.UI;

public class Part4V2Step22TutorialPanel : TutorialPanel
{
	[Header("Step Specific")]
	public Vector3 placementLocation;
	public string confirmButtonLinkName;
	public string rotateButtonLinkName;
	public bool setTutorialObjectTrackers;

	private Button confirmButton;
	private Button rotateButton;

	private MapEditorInterface mapEditorInterface;

	protected override void 
		StepStarting()
	{
		mapEditorInterface.onItemPlacementConfirm += OnItemPlacementConfirm;
		mapEditorInterface.onItemPlacementCancel += OnItemPlacementCancel;
		mapEditorInterface.onRoomDrag += OnRoomDrag;

		confirmButton.enabled = true;
		confirmButton.interactable = true;

		WorldTutorialObjectTracker[] trackers = GetComponentsInChildren<WorldTutorialObjectTracker>();
		foreach( WorldTutorialObjectTracker tracker in trackers )
		{
			tracker.SetTarget( placementLocation );
		}
		TutorialObjectTracker[] uiTrackers = GetComponentsInChildren<TutorialObjectTracker>();
		foreach( TutorialObjectTracker tracker in uiTrackers )
		{
			tracker.targetGameObject = confirmButton.gameObject;
		}
	}

	protected override void 
		StepEnding()
	{
		mapEditorInterface.onItemPlacementConfirm -= OnItemPlacementConfirm;
		mapEditorInterface.onItemPlacementCancel -= OnItemPlacementCancel;
		mapEditorInterface.onRoomDrag -= OnRoomDrag;

		// Only enabled is cleared here; interactable stays true from StepStarting.
		confirmButton.enabled = false;
	}

	protected override bool 
		CanStartStep()
	{
		confirmButton = TutorialManager.FindTutorialLinkComponent<Button>( linkedPanel , confirmButtonLinkName );
		if( confirmButton == null ) return false;

		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if( mapEditorInterface == null ) return false;

		return true;
	}

	private void 
		OnItemPlacementConfirm( CastleObject castleObject , ref bool allowConfirm )
	{
		// Distance is measured from localPosition to placementLocation. With a target of (0,0,0)
		// and a localPosition of (0.6,0,0.9), the magnitude is about 1.08, so the confirm is
		// refused.
		if( !castleObject.CanBePlaced
			|| ( castleObject.transform.localPosition - placementLocation ).magnitude > 1.0f
			)
		{
			allowConfirm = false;
			return;
		}

		PlaceableRoom placeableRoom = castleObject as PlaceableRoom;
		if( placeableRoom == null
			|| placeableRoom.roomData.rotIteration == RotationIteration.None
			|| placeableRoom.roomData.rotIteration == RotationIteration.Deg180
			)
		{
			allowConfirm = false;
			return;
		}

		EndStep();
	}

	private void 
		OnItemPlacementCancel( CastleObject castleObject , ref bool allowCancel )
	{
		allowCancel = false;
	}

	public void 
		OnRoomDrag( CastleObject castleObject , Vector3 newPosition , ref bool allowRoomDrag )
	{
		if( ( newPosition - placementLocation ).magnitude > 1.0f )
		{
			allowRoomDrag = false;
		}
	}

}
