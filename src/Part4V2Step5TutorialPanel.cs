/*
 * The player drags a newly selected item into the castle while the camera follows the heart room.
 * StepStarting refuses placement cancel and starts a coroutine that waits for the selected item
 * with the given internalName, then aims world trackers from placementLocation at it. The step
 * ends either on a valid placement confirm or, in Update, when a drag that has begun stops with
 * the item in a placeable spot.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utilities;

public class Part4V2Step5TutorialPanel : TutorialPanel
{
	public string internalName;
	public Vector3 placementLocation = new Vector3( -5 , 0 , 5 );

	public float cameraDistance = 10.0f;
	public Vector3 cameraPositionOffset;

	private MapEditorInterface mapEditorInterface;
	private bool hasStartedDragging = false;

	private void
		Update()
	{
		if( isActive )
		{
			// hasStartedDragging latches true, so an item that is already placeable before any
			// drag does not end the step at once.
			if( mapEditorInterface.isDraggingObject )
			{
				hasStartedDragging = true;
			}
			else if( hasStartedDragging
				&& mapEditorInterface.curSelectedItem.CanBePlaced
				)
			{
				EndStep();
			}

			Vector3 cameraTo = mapEditorInterface.castleBuilderScript.HeartRoom.transform.position + cameraPositionOffset - CameraManager.Instance.gameCamera.transform.forward * cameraDistance;
			CameraManager.Instance.gameCamera.transform.DOKill();
			CameraManager.Instance.gameCamera.transform.DOMove( cameraTo , 0.6f );
		}
	}

	protected override void 
		StepStarting()
	{
		mapEditorInterface.onItemPlacementConfirm += OnItemPlacementConfirm;
		mapEditorInterface.onItemPlacementCancel += OnItemPlacementCancel;

		StartCoroutine( __setTrackers() );
	}

	private IEnumerator
		__setTrackers()
	{
		while( mapEditorInterface.curSelectedItem == null || mapEditorInterface.curSelectedItem.ObjectData.internalName != internalName )
		{
			// Polls once per frame, and keeps waiting for as long as no item with that name is
			// selected.
			yield return 0;
		}

		WorldTutorialObjectTracker[] trackers = GetComponentsInChildren<WorldTutorialObjectTracker>();
		foreach( WorldTutorialObjectTracker tracker in trackers )
		{
			tracker.SetTarget( placementLocation , mapEditorInterface.curSelectedItem.gameObject );
		}
	}

	protected override void 
		StepEnding()
	{
		mapEditorInterface.onItemPlacementConfirm -= OnItemPlacementConfirm;
		mapEditorInterface.onItemPlacementCancel -= OnItemPlacementCancel;
	}

	protected override bool 
		CanStartStep()
	{
		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if( mapEditorInterface == null ) return false;

		return true;
	}

	private void 
		OnItemPlacementConfirm( CastleObject castleObject , ref bool allowConfirm )
	{
		if( !castleObject.CanBePlaced )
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
}
