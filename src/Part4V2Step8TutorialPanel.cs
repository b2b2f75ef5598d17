/*
 * Works on the item selected in the map editor at the moment CanStartStep runs, kept as
 * objectToUpgrade. While the step is active, selecting castle objects is refused but move confirm
 * and move cancel are allowed. The step ends when the linked button is clicked or when a
 * CastleObjectReady game event arrives for that same object. StepEnding removes every subscription
 * and the button listener added in StepStarting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Part4V2Step8TutorialPanel : TutorialPanel
{
	[Header("Interactable Button")]
	public string buttonLinkName;
	public bool setTutorialObjectTrackers;

	private Button button;

	private MapEditorInterface mapEditorInterface;
	private CastleObject objectToUpgrade;

	protected override void 
		StepStarting()
	{
		mapEditorInterface.onCastleObjectSelect += onCastleObjectSelect;
		mapEditorInterface.onItemMoveConfirm += onItemMoveConfirm;
		mapEditorInterface.onItemMoveCancel += onItemMoveCancel;

		Singleton<GameEventManager>.Instance.Subscribe( GameEventType.CastleObjectReady , OnCastleObjectReady );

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
		mapEditorInterface.onCastleObjectSelect -= onCastleObjectSelect;
		mapEditorInterface.onItemMoveConfirm -= onItemMoveConfirm;
		mapEditorInterface.onItemMoveCancel -= onItemMoveCancel;

		Singleton<GameEventManager>.Instance.Unsubscribe( GameEventType.CastleObjectReady , OnCastleObjectReady );

		button.enabled = false;
		button.onClick.RemoveListener( EndStep );
	}

	protected override bool 
		CanStartStep()
	{
		button = TutorialManager.FindTutorialLinkComponent<Button>( linkedPanel , buttonLinkName );
		if( button == null ) return false;

		mapEditorInterface = FindObjectOfType<MapEditorInterface>();
		if( mapEditorInterface == null ) return false;

		objectToUpgrade = mapEditorInterface.curSelectedItem;
		// The start fails when nothing is selected, because the ready event is matched against
		// this reference.
		if( objectToUpgrade == null ) return false;

		return true;
	}

	public void
		onCastleObjectSelect( CastleObject castleObject , ref bool allowSelection )
	{
		allowSelection = false;
	}

	public void 
		onItemMoveConfirm( CastleObject castleObject , ref bool allowMove )
	{
		allowMove = true;
	}

	public void 
		onItemMoveCancel( CastleObject castleObject , ref bool allowCancel )
	{
		allowCancel = true;
	}

	public void
		OnCastleObjectReady( GameEventData gameEventData )
	{
		// The cast yields null for other event data types, which are ignored, as are ready events
		// for any other object.
		CastleObjectReadyGameEventData castleObjectReadyGameEventData = gameEventData as CastleObjectReadyGameEventData;
		if( castleObjectReadyGameEventData != null
			&& objectToUpgrade == castleObjectReadyGameEventData.castleObject
			)
		{
			EndStep();
		}
	}
}
