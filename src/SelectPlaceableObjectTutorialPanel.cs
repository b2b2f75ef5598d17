/*
 * Binds the step to the first castle object whose internalName matches objectInternalName and
 * keeps the camera following it. CanStartStep finds MapEditorInterface and the target, and for
 * Collect or Hatch it rewinds the object's stored times so the object is ready for that action.
 * StepStarting then aims world trackers at the target and hooks the selection and upgrade events.
 * Selecting any other object is refused. Select and Collect steps end when the target is selected,
 * and Hatch steps end on the target's upgrade event.
 */
using DG.Tweening;
using UnityEngine;
using Utilities;

public class SelectPlaceableObjectTutorialPanel : TutorialPanel
{
	/// <summary>
	/// Chooses the action that completes the step: selecting the target, hatching it through the
	/// upgrade event, or selecting it to collect.
	/// </summary>
	public enum StepType
	{
		Select,
		Hatch,
		Collect,
	}

	public string objectInternalName;

	private MapEditorInterface mapEditorInterface;
	private CastleObject targetObject;

	[Header("Step Specific")]
	public StepType stepType = StepType.Collect;

	public float cameraDistance = 10.0f;
	public Vector3 cameraPositionOffset;

	private void
		Update()
	{
		if( targetObject != null )
		{
			Vector3 cameraTo = targetObject.transform.position + cameraPositionOffset - CameraManager.Instance.gameCamera.transform.forward * cameraDistance;

			CameraManager.Instance.gameCamera.transform.DOKill();
			CameraManager.Instance.gameCamera.transform.DOMove( cameraTo , 0.6f );
		}
	}

	protected override void 
		StepStarting()
	{
		if( targetObject != null )
		{
			Vector3 cameraTo = targetObject.transform.position + cameraPositionOffset - CameraManager.Instance.gameCamera.transform.forward * cameraDistance;

			CameraManager.Instance.gameCamera.transform.DOKill();
			CameraManager.Instance.gameCamera.transform.DOMove( cameraTo , 0.6f );
		}

		mapEditorInterface.onCastleObjectSelect += OnCastleObjectSelect;
		mapEditorInterface.onItemUpgrade += OnItemUpgrade;

		WorldTutorialObjectTracker[] trackers = GetComponentsInChildren<WorldTutorialObjectTracker>();
		foreach( WorldTutorialObjectTracker tracker in trackers )
		{
			tracker.SetTarget( targetObject.gameObject );
		}
	}

	protected override void 
		StepEnding()
	{
		mapEditorInterface.onCastleObjectSelect -= OnCastleObjectSelect;
		mapEditorInterface.onItemUpgrade -= OnItemUpgrade;
	}

	protected override bool 
		CanStartStep()
	{
		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if( mapEditorInterface == null ) return false;

		CastleObject[] castleObjects = FindObjectsOfType<CastleObject>();
		for( int i=0; i<castleObjects.Length; ++i )
		{
			CastleObject objectInstance = castleObjects[i];
			if( objectInstance.ObjectData.internalName == objectInternalName )
			{
				targetObject = objectInstance;
				break;
			}
		}
		if( targetObject == null ) return false;

		switch( stepType )
		{
			case StepType.Collect:
				RevGenObject revGenObject = targetObject as RevGenObject;
				if( revGenObject == null ) return false;

				if( !revGenObject.HasResourcesStored )
				{
					// Sets the last collection time to now minus MinResourcesStoredTime. With a
					// minimum of 30 seconds, the object reads as collected 30 seconds ago.
					revGenObject.PlaceableObjData.lastCollectTime =
						GameManager.DateTimeToString(
							Singleton<GameManager>.Instance.netSyncClock.NowTime - revGenObject.MinResourcesStoredTime 
							);
				}
				break;
			case StepType.Hatch:
				if( targetObject.PlaceableObjData.upgradeLvl != 0 ) return false; // only create hatch tutorial for units at level 0

				if( !targetObject.IsInSpawnCompleteState )
				{
					// Moves lastUpgradeTime back by UpgradeDeliveryTime and sets UpgradeEndTime to
					// the current clock time, so the upgrade's end lands on now.
					targetObject.PlaceableObjData.lastUpgradeTime =
						GameManager.DateTimeToString(
							Singleton<GameManager>.Instance.netSyncClock.NowTime - targetObject.UpgradeDeliveryTime 
							);
					targetObject.UpgradeEndTime = Singleton<GameManager>.Instance.netSyncClock.NowTime;
				}
				break;
			default:
				break;
		}

		return true;
	}

	private void 
		OnCastleObjectSelect( CastleObject castleObject , ref bool allowSelection )
	{
		if( castleObject != targetObject )
		{
			allowSelection = false;
		}
		else
		{
			if( stepType == StepType.Select
				|| stepType == StepType.Collect
				)
			{
				EndStep();
			}
		}
	}

	private void 
		OnItemUpgrade( CastleObject castleObject , ref bool allowSelectUpgradeUnit )
	{
		// During a Hatch step, upgrades are refused for every object, including the target, whose
		// upgrade still ends the step. Other step types leave the flag untouched.
		if( stepType == StepType.Hatch )
		{
			allowSelectUpgradeUnit = false;
			if( castleObject == targetObject )
			{
				EndStep();
			}
		}
	}
}
